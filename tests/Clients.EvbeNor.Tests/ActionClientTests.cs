/*
 * Integration tests run ActionClient against the stub EvbeNor server from the shared "server"
 * collection fixture. Each test connects a WebSocket to the stub's /cable endpoint and waits for
 * the subscription to be confirmed. It then triggers a command by POSTing to stub/commands, which
 * gives the command a fresh transaction id and sends it to every subscribed connection. The tests
 * check which ActionClient observable fires and with what values, and they read the client's
 * answers back from the stub's CableMessages queue.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Awesome.ActionCable;
using Clients.EvbeNor.Clients;
using Serilog.Core;
using Xunit;

namespace Clients.EvbeNor.Tests
{
    [Collection("server")]
    public class ActionClientTests
    {
        /// <summary>
        /// Every awaited observable fails with a TimeoutException after this long, so a lost
        /// message fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
        private readonly ServerFixture _server;

        public ActionClientTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Подключить ActionClient к каналу заглушки и дождаться подтверждения подписки
        /// </summary>
        private async Task<(ActionClient client, WebSocket webSocket)> Connect()
        {
            // Keeps the host and port of the fixture's BaseUri but swaps the scheme to ws and the
            // path to cable, which is the stub route whose middleware checks the Authorization
            // header.
            var webSocket = new WebSocket(new UriBuilder(_server.BaseUri) { Scheme = "ws", Path = "cable" }.Uri.AbsoluteUri);
            var client = new ActionClient(Logger.None, webSocket, _server.Settings());
            // FirstAsync().ToTask() subscribes at once, so taking it before Connect means a
            // confirmation that arrives quickly is still caught.
            var confirmed = client.OnConfirmSubscription.FirstAsync().Timeout(Timeout).ToTask();
            client.Connect();
            await confirmed;
            return (client, webSocket);
        }

        private async Task<Guid> SendCommand(string command, Guid orderId, string guestPhone = null)
        {
            using var http = new HttpClient { BaseAddress = _server.BaseUri };
            // The stub answers with the transaction id it generated and put into the broadcast, so
            // the test can match what the client receives and sends back against this id.
            var response = await http.PostAsJsonAsync("stub/commands", new { command, order_iiko_id = orderId, guest_phone = guestPhone });
            return (await response.Content.ReadFromJsonAsync<CommandAnswer>()).transaction_id;
        }

        /// <summary>
        /// The property name matches the stub's JSON field transaction_id exactly, so
        /// ReadFromJsonAsync fills it without any name mapping.
        /// </summary>
        private record CommandAnswer(Guid transaction_id);

        [Fact]
        public async Task CheckInReachesOnCheckInAndTheAnswerCarriesThePaymentLimit()
        {
            var (client, _) = await Connect();
            var received = new ConcurrentQueue<Guid>();
            // Gathers transaction ids from all three command streams, so the later assertion
            // proves that exactly one event arrived across them and that it came from check_in.
            using var subscriptions = new System.Reactive.Disposables.CompositeDisposable(
                client.OnCheckIn.Subscribe(c => received.Enqueue(c.transactionId)),
                client.OnBonusesSpend.Subscribe(c => received.Enqueue(c.transactionId)),
                client.OnUpdatePosProperties.Subscribe(d => received.Enqueue(d.TransactionId)));
            var checkIn = client.OnCheckIn.FirstAsync().Timeout(Timeout).ToTask();
            var orderId = Guid.NewGuid();

            // get_orders goes first, and its transaction id must reach none of the three observed
            // streams, since the assertion expects only the check_in id.
            await SendCommand("get_orders", orderId);
            var transactionId = await SendCommand("check_in", orderId, "+79000000004");
            var (receivedTransaction, receivedOrder, phone) = await checkIn;
            // Answers with a payment limit of 300, which the stub records and which is read back
            // below as args.payment_limit.max.
            client.SendCheckInInfo(receivedTransaction, 300m);

            Assert.Equal((transactionId, orderId, "+79000000004"), (receivedTransaction, receivedOrder, phone));
            Assert.Equal(new[] { transactionId }, received);
            // The stub queues the parsed data of each "message" command, and the answer is picked
            // out by its args.transaction_id.
            var answer = await ServerFixture.WaitFor(() => _server.State.CableMessages.FirstOrDefault(m => (Guid)m["args"]["transaction_id"] == transactionId));
            Assert.Equal("check_in", (string)answer["action"]);
            Assert.Equal(300m, (decimal)answer["args"]["payment_limit"]["max"]);
            client.Disconnect();
        }

        [Fact]
        public async Task BonusesSpendReachesOnBonusesSpendAndTheExceptionArrives()
        {
            var (client, _) = await Connect();
            var bonusesSpend = client.OnBonusesSpend.FirstAsync().Timeout(Timeout).ToTask();
            var orderId = Guid.NewGuid();

            var transactionId = await SendCommand("bonuses_spend", orderId);
            // OnBonusesSpend yields only the transaction id and the order id, with no phone,
            // unlike OnCheckIn.
            Assert.Equal((transactionId, orderId), await bonusesSpend);
            client.SendBonusesSpendException(transactionId, new InvalidOperationException("Недостаточно бонусов"));

            var answer = await ServerFixture.WaitFor(() => _server.State.CableMessages.FirstOrDefault(m => (Guid)m["args"]["transaction_id"] == transactionId));
            Assert.Equal(("bonuses_spend", "Недостаточно бонусов"), ((string)answer["action"], (string)answer["error_message"]));
            client.Disconnect();
        }

        [Fact]
        public async Task UpdatePosDataReachesOnUpdatePosProperties()
        {
            var (client, _) = await Connect();
            var update = client.OnUpdatePosProperties.FirstAsync().Timeout(Timeout).ToTask();

            // update_pos_data is the only command the stub sends as a content object holding data
            // as nested JSON, not as a JSON string, so this test covers the other parsing path.
            var transactionId = await SendCommand("update_pos_data", Guid.NewGuid());

            Assert.Equal(transactionId, (await update).TransactionId);
            client.Disconnect();
        }

        [Fact]
        public async Task DisconnectedClientDoesNotReconnect()
        {
            var (client, webSocket) = await Connect();

            client.Disconnect();
            // The wait gives any reconnect attempt time to happen before the socket state is
            // checked.
            await Task.Delay(TimeSpan.FromSeconds(11));

            // The stub WebSocket reports IsAlive only while its current ClientWebSocket is Open,
            // so a reconnect would replace the socket with an open one and make this true.
            Assert.False(webSocket.IsAlive);
        }
    }
}
