/*
 * Contract for registering the plugin's addresses, port, version and terminal role with the
 * server, and for disconnecting.
 */
using System;
using Clients.EvbeNor.Models;

namespace Clients.EvbeNor.Interfaces
{
    public interface IAuthClient
    {
        ConnectResponse Connect(string[] pluginIps, int pluginPort, Version pluginVersion, bool isMainTerminal);
        bool Disconnect(Exception exception = null);
    }
}
