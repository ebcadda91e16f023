// Пример: роль плагина iiko Front, который подключается к сервису EvbeNor, отправляет заказы
// и отвечает на команды канала ActionCable. Аргументы: адрес сервиса и токен.
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Awesome.ActionCable;
using Clients.EvbeNor.Clients;
using Clients.EvbeNor.Models;
using Moq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Serilog;

// The first argument, if given, must be an absolute URI, because the Uri constructor throws
// otherwise; without it a local default is used.
var baseUri = new Uri(args.Length > 0 ? args[0] : "http://127.0.0.1:5080");
var settings = new EvbeNorSettings { BaseUri = baseUri, AuthToken = args.Length > 1 ? args[1] : "dev-token" };
var logger = Log.Logger = new LoggerConfiguration().WriteTo.Console().CreateLogger();

// 1. Подключение плагина
var authClient = new AuthClient(logger, settings);
// Collects every IPv4 unicast address on all interfaces, loopback included, and passes them to
// Connect with port 9042.
var ips = NetworkInterface.GetAllNetworkInterfaces()
    .SelectMany(i => i.GetIPProperties().UnicastAddresses)
    .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
    .Select(a => a.Address.ToString())
    .ToArray();
// Connect also receives this assembly's version, and Credentials may be null, so the login is read
// with a null-conditional.
var connect = authClient.Connect(ips, 9042, typeof(Program).Assembly.GetName().Version, true);
Console.WriteLine($"Connect: success={connect.IsSuccess}, login={connect.Credentials?.Login}");

// 2. Заказы iiko Front (их роль играет Moq) и их отправка
var customerId = Guid.NewGuid();
// Moq answers TryGetClientById only for customerId, returning a client whose single phone is
// marked main.
var operationService = Mock.Of<IOperationService>(s => s.TryGetClientById(customerId)
    == Mock.Of<IClient>(c => c.Phones == new[] { Mock.Of<IPhone>(p => p.IsMain && p.Value == "+79000000001") }));
// Only the second order lists customerId, so only that order can be matched to the mocked client.
var orders = new[]
{
    new Order(Mock.Of<IOrder>(o => o.Id == Guid.Parse("11111111-1111-1111-1111-111111111111") && o.Number == 1 && o.ResultSum == 1500m)),
    new Order(Mock.Of<IOrder>(o => o.Id == Guid.Parse("22222222-2222-2222-2222-222222222222") && o.Number == 2 && o.ResultSum == 800m
                                   && o.CustomerIds == new[] { customerId }))
};
var ordersClient = new OrdersClient(logger, settings);
// The first order is sent on its own and then again with the second, so the service receives it
// twice.
Console.WriteLine($"SetOrder {orders[0].Id}: {Show(ordersClient.SetOrder(orders[0]))}");
var setOrders = ordersClient.SetOrders(orders, operationService);
Console.WriteLine($"SetOrders: {Show(setOrders)}, total_orders={setOrders.TotalOrders}");

// 3. Телефон гостя и лимит списания бонусов
Console.WriteLine($"SetGuest: {Show(ordersClient.SetGuest(orders[0].Id, "+79001234567"))}");
// The same order gets a limit of 500 and then 0, and each response is printed.
Console.WriteLine($"SetBonusLimit 500: {Show(ordersClient.SetBonusLimit(orders[0].Id, 500m))}");
Console.WriteLine($"SetBonusLimit 0: {Show(ordersClient.SetBonusLimit(orders[0].Id, 0m))}");

// 4. Канал ActionCable
var webSocket = new WebSocket(new UriBuilder(baseUri) { Scheme = baseUri.Scheme == "https" ? "wss" : "ws", Path = "cable" }.Uri.AbsoluteUri);
var actionClient = new ActionClient(logger, webSocket, settings);
actionClient.OnConfirmSubscription.Subscribe(_ => Console.WriteLine("Channel: subscription confirmed"));
// Handlers are attached before Connect, so commands that arrive right after connecting are
// handled.
actionClient.OnCheckIn.Subscribe(command =>
{
    Console.WriteLine($"check_in: transaction={command.transactionId}, order={command.orderId}, phone={command.guestPhone}");
    var order = orders.FirstOrDefault(o => o.Id == command.orderId);
    // The order id is looked up only among the two local orders, and an unknown id is answered
    // with an exception under the same transaction id.
    if (order == null)
    {
        actionClient.SendCheckInException(command.transactionId, new InvalidOperationException($"Order {command.orderId} not found"));
        return;
    }
    Console.WriteLine($"SetGuest: {Show(ordersClient.SetGuest(order.Id, command.guestPhone))}");
    // The guest phone is stored first, and then the order sum is reported back.
    actionClient.SendCheckInInfo(command.transactionId, order.ResultSum);
});
actionClient.OnBonusesSpend.Subscribe(command =>
{
    Console.WriteLine($"bonuses_spend: transaction={command.transactionId}, order={command.orderId}");
    // A spend command is acknowledged with only its transaction id, and no local state changes.
    actionClient.SendBonusesSpendInfo(command.transactionId);
});
actionClient.OnUpdatePosProperties.Subscribe(data => Console.WriteLine($"update_pos_data: transaction={data.TransactionId}"));
actionClient.Connect();
Console.WriteLine($"Channel connected: {webSocket.IsAlive}. Press Enter to stop.");

// 5. Завершение
Console.ReadLine();
// Only the second order is deleted, and only its HTTP status code is printed.
Console.WriteLine($"DeleteOrder {orders[1].Id}: {ordersClient.DeleteOrder(orders[1].Id).StatusCode}");
// The channel is closed before the plugin disconnects from the service.
actionClient.Disconnect();
Console.WriteLine("Channel disconnected");
Console.WriteLine($"Disconnect: {authClient.Disconnect()}");

static string Show(ResponseBase response)
{
    // With errors "a" and "b" this prints "success=False, errors=a; b", while a null or empty list
    // prints only the flag.
    return response.Errors?.Count > 0 ? $"success={response.IsSuccess}, errors={string.Join("; ", response.Errors)}" : $"success={response.IsSuccess}";
}
