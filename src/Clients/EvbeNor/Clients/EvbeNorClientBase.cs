using Clients.EvbeNor.Authenticators;
using Clients.EvbeNor.Interfaces;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using Serilog;

namespace Clients.EvbeNor.Clients
{
    /// <summary>
    /// Базовый API-клиент
    /// </summary>
    public abstract class EvbeNorClientBase
    {
        public readonly ILogger Logger;

        private readonly IEvbeNorSettings Settings;
        
        protected EvbeNorClientBase(ILogger logger, IEvbeNorSettings settings)
        {
            Logger = logger;
            Settings = settings;

            RestClient = new RestClient(Settings.BaseUri)
            {
                Authenticator = new EvbeNorAuthenticator(logger, settings)
            };
            
            RestClient.UseNewtonsoftJson(new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                NullValueHandling = NullValueHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            });
        }

        public RestClient RestClient { get; set; }

        
    }
}
