/*
 * Checks two model types without any server. Order snapshots are built from host orders mocked
 * with Moq. A connect response works out which credentials it exposes.
 */
using System;
using System.Collections.Generic;
using Clients.EvbeNor.Helpers;
using Clients.EvbeNor.Models;
using Moq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Xunit;

namespace Clients.EvbeNor.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void OrderSnapshotsCopyTheHostOrderAndNeverHoldNullGuests()
        {
            // The same list instance goes into the mock, so Assert.Same can show that the snapshot
            // keeps the reference rather than a copy.
            var customerIds = new List<Guid> { Guid.NewGuid() };
            // Guests is null on both mocks, yet each snapshot must still expose an empty
            // collection, as the later asserts on Guests require.
            var host = Mock.Of<IOrder>(o => o.Id == Guid.NewGuid() && o.Number == 7 && o.ResultSum == 450m
                                            && o.CustomerIds == customerIds && o.Guests == null);
            var client = Mock.Of<IClient>();
            var delivery = Mock.Of<IDeliveryOrder>(o => o.Id == Guid.NewGuid() && o.Phone == "+79000000001"
                                                        && o.Client == client && o.Guests == null);

            var order = new Order(host);
            var deliveryOrder = new DeliveryOrder(delivery);

            Assert.Equal((host.Id, 7, 450m), (order.Id, order.Number, order.ResultSum));
            Assert.Same(customerIds, order.CustomerIds);
            Assert.Empty(order.Guests);
            Assert.Equal((delivery.Id, "+79000000001"), (deliveryOrder.Id, deliveryOrder.Phone));
            Assert.Same(client, deliveryOrder.Client);
            Assert.Empty(deliveryOrder.Guests);
        }

        [Fact]
        public void CredentialsAreDecryptedWithTheKeyElsePosCredentialsAreUsed()
        {
            // The key is 32 characters and the IV 16. ConnectResponse.Key carries both, joined by
            // a colon.
            const string key = "0123456789abcdef0123456789abcdef";
            const string iv = "fedcba9876543210";
            var encrypted = Cryptography.Encrypt("{\"login\":\"front\",\"password\":\"secret\"}", key, iv);
            var posCredentials = new Credentials { Login = "pos" };

            var decrypted = new ConnectResponse { Key = $"{key}:{iv}", CredentialsString = encrypted, PosCredentials = posCredentials };
            // With no Key and no CredentialsString, Credentials falls back to the given
            // PosCredentials.
            var fallback = new ConnectResponse { PosCredentials = posCredentials };
            // A Key that is not in the key:IV form makes Credentials null. No PosCredentials is
            // set here to fall back on.
            var badKey = new ConnectResponse { Key = "short", CredentialsString = encrypted };

            Assert.Equal(("front", "secret"), (decrypted.Credentials.Login, decrypted.Credentials.Password));
            Assert.Same(posCredentials, fallback.Credentials);
            Assert.Null(badKey.Credentials);
        }
    }
}
