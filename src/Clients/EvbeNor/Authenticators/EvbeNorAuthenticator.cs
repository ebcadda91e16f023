/*
 * Adds the configured token and a JSON content type to each outgoing RestSharp request.
 * Authenticate passes the injected settings to AddEvbeNorHeaders, logs any failure, and returns it
 * as a faulted ValueTask instead of throwing.
 */
using RestSharp;
using RestSharp.Authenticators;
using Clients.EvbeNor.Interfaces;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Clients.EvbeNor.Authenticators
{
    public class EvbeNorAuthenticator : IAuthenticator
    {
        private const string AuthorizationHeaderName = "Authorization";

        private const string ContentTypeHeaderName = "Content-type";
        private const string ContentTypeHeaderValue = "application/json";

        private readonly ILogger _logger;
        private readonly IEvbeNorSettings _settings;

        public EvbeNorAuthenticator(ILogger logger, IEvbeNorSettings settings)
        {
            _logger = logger;
            _settings = settings;
        }

        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            try
            {
                AddEvbeNorHeaders(request, _settings);

                return new ValueTask();
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "При аутентификации произошла ошибка: {ErrorMessage}", exception.Message);
                return new ValueTask(Task.FromException(exception));
            }
        }

        public RestRequest AddEvbeNorHeaders(RestRequest request, IEvbeNorSettings settings)
        {
            // The token is sent exactly as configured, with no scheme prefix. AddOrUpdateHeader
            // replaces any existing value, so authenticating the same request twice does not
            // duplicate the header.
            request.AddOrUpdateHeader(AuthorizationHeaderName, settings.AuthToken);
            request.AddOrUpdateHeader(ContentTypeHeaderName, ContentTypeHeaderValue);

            return request;
        }

    }
}
