/*
 * Registers the plugin with the server over HTTP and unregisters it, using the authenticated
 * RestClient set up by EvbeNorClientBase. Connect posts the plugin's addresses, version and
 * main-terminal flag, and it returns a ConnectResponse on every path, turning a missing body or a
 * thrown exception into an Errors list. Disconnect posts an error message and returns the server's
 * boolean reply, or false on any exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Clients.EvbeNor.Interfaces;
using Clients.EvbeNor.Models;
using Clients.General.Extensions;
using RestSharp;
using Serilog;

namespace Clients.EvbeNor.Clients
{
    /// <summary>
    /// Http-клиент авторизации
    /// </summary>
    public class AuthClient : EvbeNorClientBase, IAuthClient
    {
        private const string ApiConnectPath = "api/v1/plugins/connect";
        private const string ApiDisconnectPath = "api/v1/plugins/disconnect";
        private const string NoneErrorValue = "None";
        /// <summary>
        /// This is the format for one machine address, ip followed by port.
        /// </summary>
        private const string PluginAddress = "{0}:{1}";

        public AuthClient(ILogger logger, IEvbeNorSettings settings): base(logger, settings)
        {
            
        }

        /// <summary>
        /// Отправить запрос на подключение и получить данные для подключения к WebSocket
        /// </summary>
        /// <param name="pluginIps">IP сервера плагина</param>
        /// <param name="pluginPort">Порт, на котором запущен плагин</param>
        /// <param name="pluginVersion">Версия плагина в корреоктном формате</param>
        /// <param name="isMainTerminal">Является ли данный клиент основным</param>
        /// <returns>Результат подключения к API</returns>
        public ConnectResponse Connect(string[] pluginIps, int pluginPort, Version pluginVersion,
            bool isMainTerminal)
        {
            try
            {
                // For example, pluginIps {A, B} and port 9042 give machine_name "A:9042" and
                // machine_names ["A:9042","B:9042"]. An empty array makes First throw, and the
                // catch turns that into an error response.
                var request = new RestRequest(ApiConnectPath, Method.Post)
                    .AddJsonBody(new
                    {
                        machine_name = string.Format(PluginAddress, pluginIps.First(), pluginPort),
                        machine_names = pluginIps.Select(ip => string.Format(PluginAddress, ip, pluginPort)),
                        plugin_version = pluginVersion.ToString(),
                        is_main_terminal = isMainTerminal
                    }, "application/json");

                var response = RestClient.SafeExecute<ConnectResponse>(request, Logger);
                // If no body was parsed, a response is built whose only error is the transport
                // exception's message. That entry is null when the request failed without an
                // exception.
                var connectInfo = response.Data ?? new ConnectResponse { Errors = new ReadOnlyCollection<string>(new List<string> { response.ErrorException?.Message }) };

                // Success follows the HTTP outcome, even when a body was parsed from an error
                // response.
                connectInfo.IsSuccess = response.IsSuccessful;
                
                return connectInfo;
            }
            catch (Exception e)
            {
                // IsSuccess is not set on this path, and the exception message becomes the only
                // error.
                return new ConnectResponse
                {
                    Errors = new ReadOnlyCollection<string>(new List<string>
                    {
                        e.Message
                    })
                };
            }
        }

        /// <summary>
        /// Закрыть соединение с API Front
        /// </summary>
        /// <param name="exception">Ошибка, при которой было закрыто соединение</param>
        /// <returns>Было ли успешно выполнено отключение</returns>
        public bool Disconnect(Exception exception = null)
        {
            try
            {
                var request = new RestRequest(ApiDisconnectPath, Method.Post);

                // The server always receives error_message: the literal None for a normal
                // disconnect, otherwise the exception's message.
                if (exception == null)
                {
                    request.AddJsonBody(new
                    {
                        error_message = NoneErrorValue
                    }, "application/json");
                }
                else
                {
                    request.AddJsonBody(new
                    {
                        error_message = exception.Message
                    }, "application/json");
                }


                var response = RestClient.Execute<bool>(request, Logger);

                // The server's boolean reply is returned as the result. Any exception during
                // building or sending yields false instead.
                return response.Data;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
