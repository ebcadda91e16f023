/*
 * Holds the server base address and the token the authenticator sends as Authorization.
 */
using System;

namespace Clients.EvbeNor.Interfaces
{
    public interface IEvbeNorSettings
    {
        Uri BaseUri { get; set; }
        string AuthToken { get; set; }

    }
}
