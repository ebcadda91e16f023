/*
 * Runs the HTTP clients against the in-process stub server, then checks what the stub recorded in
 * its ServiceState. Every test shares one server through the "server" collection, so state left by
 * other tests stays around. Assertions therefore look entries up by freshly generated order ids,
 * or skip bulk sizes recorded before the call. The last test points at an unreachable address. It
 * shows which checks answer before any request is made, and how connection failures come back as
 * errors instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.EvbeNor.Clients;
using Clients.EvbeNor.Models;
using Moq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Serilog.Core;
using Xunit;

namespace Clients.EvbeNor.Tests
{
    [Collection("server")]
    public class RestJobsTests
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// One client serves all order tests and uses the fixture's default token.
        /// </summary>
        private readonly OrdersClient _orders;

        public RestJobsTests(ServerFixture server)
        {
            _server = server;
            _orders = new OrdersClient(Logger.None, server.Settings());
        }

        private static IOrder HostOrder(params Guid[] customerIds)
        {
            // Each call creates a new random Id, so orders from different tests never collide in
            // the shared state.
            return Mock.Of<IOrder>(o => o.Id == Guid.NewGuid() && o.Number == 1 && o.ResultSum == 100m && o.CustomerIds == customerIds);
        }

        /// <summary>
        /// Гость iiko Front; заказ сериализуется вместе с ним, поэтому это не Mock
        /// </summary>
        private record HostClient(IReadOnlyList<IPhone> Phones) : IClient;

        private record HostPhone(bool IsMain, string Value) : IPhone;

        /// <summary>
        /// The main phone comes second, after a non-main one, so the delivered phone shows that the
        /// one marked IsMain is chosen rather than the first.
        /// </summary>
        private static IClient ClientWithPhone(string phone)
        {
            return new HostClient(new[] { new HostPhone(false, "+70000000000"), new HostPhone(true, phone) });
        }

        [Fact]
        public void ConnectReturnsDecryptedCredentialsAndAWrongTokenFails()
        {
            var response = new AuthClient(Logger.None, _server.Settings()).Connect(new[] { "127.0.0.1", "127.0.0.2" }, 9042, new Version(1, 2, 3), true);
            // A token the stub was not started with gives a response whose IsSuccess is false,
            // rather than an exception.
            var refused = new AuthClient(Logger.None, _server.Settings("wrong")).Connect(new[] { "127.0.0.1" }, 9042, new Version(1, 2, 3), true);

            Assert.True(response.IsSuccess);
            Assert.Equal("front", response.Credentials.Login);
            var plugin = _server.State.Plugins["127.0.0.1:9042"];
            Assert.Equal(new[] { "127.0.0.1:9042", "127.0.0.2:9042" }, plugin["machine_names"].AsArray().Select(n => (string)n));
            Assert.Equal("1.2.3", (string)plugin["plugin_version"]);
            Assert.False(refused.IsSuccess);
        }

        [Fact]
        public void DisconnectDeliversTheExceptionMessage()
        {
            var result = new AuthClient(Logger.None, _server.Settings()).Disconnect(new InvalidOperationException("Плагин остановлен"));

            Assert.True(result);
            Assert.Equal("Плагин остановлен", _server.State.LastDisconnectMessage);
        }

        [Fact]
        public void SetOrderStoresTheSnapshot()
        {
            var order = new Order(HostOrder());

            var response = _orders.SetOrder(order);

            Assert.True(response.IsSuccess);
            // The stub keeps the serialized order, so ResultSum is read back from JSON.
            Assert.Equal(100m, (decimal)_server.State.Orders[order.Id]["ResultSum"]);
        }

        [Fact]
        public void SetOrdersDeliversPhonesFromTheClientAndFromTheOperationService()
        {
            var customerId = Guid.NewGuid();
            // withClient has its Client set directly. withCustomer carries only a customer id,
            // which the mocked operation service resolves to a client with a different main phone.
            var operationService = Mock.Of<IOperationService>(s => s.TryGetClientById(customerId) == ClientWithPhone("+79000000002"));
            var withClient = new Order(HostOrder()) { Client = ClientWithPhone("+79000000001") };
            var withCustomer = new Order(HostOrder(customerId));

            var response = _orders.SetOrders(new[] { withClient, withCustomer }, operationService);

            Assert.Equal(2, response.TotalOrders);
            Assert.Equal("+79000000001", _server.State.OrderPhones[withClient.Id]);
            Assert.Equal("+79000000002", _server.State.OrderPhones[withCustomer.Id]);
        }

        [Fact]
        public void SetOrderGroupsSendsGroupsOfNinetyNine()
        {
            // The count is taken before the call, because earlier tests in the collection may
            // already have sent bulks.
            var sent = _server.State.BulkSizes.Count;

            _orders.SetOrderGroups(Enumerable.Range(0, 150).Select(_ => new Order(HostOrder())).ToList(), Mock.Of<IOperationService>());

            // The 150 orders are split into groups of at most 99: first 99, then the remaining 51.
            Assert.Equal(new[] { 99, 51 }, _server.State.BulkSizes.Skip(sent));
        }

        [Fact]
        public void GuestBonusLimitAndDeleteReachAStoredOrderAndFailForAnUnknownOne()
        {
            var order = new Order(HostOrder());
            // The order must be stored first. The same three calls on an id the stub never
            // received must fail.
            _orders.SetOrder(order);
            var unknown = Guid.NewGuid();

            Assert.True(_orders.SetGuest(order.Id, "+79000000003").IsSuccess);
            Assert.True(_orders.SetBonusLimit(order.Id, 250m).IsSuccess);
            // DeleteOrder's response reports through IsSuccessful, while the other two use
            // IsSuccess.
            Assert.True(_orders.DeleteOrder(order.Id).IsSuccessful);
            Assert.Equal("+79000000003", _server.State.GuestPhones[order.Id]);
            Assert.Equal(250m, _server.State.BonusLimits[order.Id]);
            Assert.True(_server.State.DeletedOrders.ContainsKey(order.Id));

            Assert.False(_orders.SetGuest(unknown, "+79000000003").IsSuccess);
            Assert.False(_orders.SetBonusLimit(unknown, 250m).IsSuccess);
            Assert.False(_orders.DeleteOrder(unknown).IsSuccessful);
        }

        [Fact]
        public void ChecksAnswerWithoutARequestAndAnUnreachableServiceAnswersWithTheError()
        {
            // Nothing listens on port 9 here, so every request that is actually sent fails at
            // connection.
            var unreachable = new EvbeNorSettings { BaseUri = new Uri("http://127.0.0.1:9"), AuthToken = ServerFixture.Token };
            var offline = new OrdersClient(Logger.None, unreachable);
            var tooMany = Enumerable.Range(0, 100).Select(_ => new Order(HostOrder())).ToList<IOrder>();

            // A blank phone and a zero limit are refused by the client itself. The errors are
            // these fixed messages, not a connection error.
            Assert.Equal(new[] { "Phone is null." }, offline.SetGuest(Guid.NewGuid(), " ").Errors);
            Assert.Equal(new[] { "Max sum must be greater than zero" }, offline.SetBonusLimit(Guid.NewGuid(), 0m).Errors);
            // 100 orders exceed the 99 allowed per call, so SetOrders throws instead of returning
            // errors.
            Assert.Throws<ArgumentException>(() => offline.SetOrders(tooMany, Mock.Of<IOperationService>()));

            // Calls that do send a request return a single error mentioning the unreachable
            // address.
            Assert.Contains("127.0.0.1:9", Assert.Single(offline.SetOrders(tooMany.Take(1), Mock.Of<IOperationService>()).Errors));
            Assert.Contains("127.0.0.1:9", Assert.Single(offline.SetGuest(Guid.NewGuid(), "+79000000003").Errors));
            Assert.Contains("127.0.0.1:9", Assert.Single(offline.SetBonusLimit(Guid.NewGuid(), 250m).Errors));
            Assert.Contains("127.0.0.1:9", Assert.Single(new AuthClient(Logger.None, unreachable).Connect(new[] { "127.0.0.1" }, 9042, new Version(1, 0), true).Errors));
        }
    }
}
