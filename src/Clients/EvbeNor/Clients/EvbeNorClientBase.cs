/*
 * Gives each HTTP client a RestClient bound to the base URI from settings, authenticated by
 * EvbeNorAuthenticator and serializing with Newtonsoft.Json, and shares the logger with
 * subclasses.
 */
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

        private readonly IEvbeNorSettings _settings;
        
        protected EvbeNorClientBase(ILogger logger, IEvbeNorSettings settings)
        {
            Logger = logger;
            _settings = settings;

            // The client is created once in the constructor, so it keeps the base URI that the
            // settings held at construction.
            RestClient = new RestClient(_settings.BaseUri)
            {
                Authenticator = new EvbeNorAuthenticator(logger, settings)
            };
            
            // Null properties are left out of request bodies, and Replace makes deserialization
            // overwrite collections instead of adding to existing ones.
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
