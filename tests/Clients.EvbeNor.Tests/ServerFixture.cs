/*
 * Starts the stub EvbeNor service once for the whole "server" collection and hands tests settings
 * pointing at it. It also exposes the ServiceState the stub fills, so tests can assert on what
 * arrived. InitializeAsync must complete before State, BaseUri or Settings are used.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Clients.EvbeNor.Models;
using EvbeNorServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Clients.EvbeNor.Tests
{
    /// <summary>
    /// Заглушка сервиса EvbeNor, запущенная в процессе тестов на свободном порту 127.0.0.1
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        public const string Token = "test-token";

        private WebApplication _app;

        public ServiceState State { get; private set; }

        public Uri BaseUri { get; private set; }

        /// <summary>
        /// The default token matches the one the stub is started with; any other value makes the
        /// stub refuse requests.
        /// </summary>
        public EvbeNorSettings Settings(string token = Token)
        {
            return new EvbeNorSettings { BaseUri = BaseUri, AuthToken = token };
        }

        /// <summary>
        /// Дождаться значения, которое сервис получает в другом потоке
        /// </summary>
        public static async Task<T> WaitFor<T>(Func<T> probe) where T : class
        {
            // Polls up to 100 times, 50 ms apart, which is about five seconds in all. A null
            // result means the value has not arrived yet.
            for (var i = 0; i < 100; i++)
            {
                var value = probe();
                if (value != null)
                {
                    return value;
                }
                await Task.Delay(50);
            }
            throw new TimeoutException();
        }

        public async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port. The login "front" is what the tests expect
            // in decrypted credentials.
            _app = StubServer.Create(new[] { "--urls", "http://127.0.0.1:0", "--token", Token, "--login", "front" });
            await _app.StartAsync();
            State = _app.Services.GetRequiredService<ServiceState>();
            // This is read after StartAsync, once Urls holds the port actually bound.
            BaseUri = new Uri(_app.Urls.First());
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
        }
    }

    /// <summary>
    /// Every test class in the "server" collection receives this one fixture instance, and xUnit
    /// runs those classes one after another.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
