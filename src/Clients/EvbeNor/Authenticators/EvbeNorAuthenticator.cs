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
        private const string ContentTypeHeaderKey = "application/json";

        private readonly ILogger             Logger;
        private readonly IEvbeNorSettings     Settings;

        public EvbeNorAuthenticator(ILogger logger, IEvbeNorSettings settings)
        {
            Logger   = logger;
            Settings = settings;
        }

        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            try
            {
                AddEvbeNorHeaders(request, Settings);

                return new ValueTask();
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "При аутентификации произошла ошибка: {ErrorMessage}", exception.Message);
                return new ValueTask(Task.FromException(exception));
            }
        }

        public RestRequest AddEvbeNorHeaders(RestRequest request, IEvbeNorSettings settings)
        {
            request.AddOrUpdateHeader(AuthorizationHeaderName, settings.AuthToken);
            request.AddOrUpdateHeader(ContentTypeHeaderName, ContentTypeHeaderKey);

            return request;
        }

    }
}
