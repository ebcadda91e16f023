// Заглушка сервиса EvbeNor: REST-методы плагинов и канал ActionCable, данные хранятся в памяти.
// Настройки (аргументы или переменные окружения): Token, Login, Password.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EvbeNorServer
{
    public static class StubServer
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Создать сервер заглушки
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.AddSingleton<ServiceState>();
            var app = builder.Build();
            var state = app.Services.GetRequiredService<ServiceState>();
            var token = app.Configuration["Token"] ?? "dev-token";
            var login = app.Configuration["Login"] ?? "front";
            var password = app.Configuration["Password"] ?? "front-secret";

            app.Use(async (context, next) =>
            {
                var path = context.Request.Path;
                if ((path.StartsWithSegments("/api") || path.StartsWithSegments("/cable"))
                    && context.Request.Headers.Authorization != token)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    await context.Response.WriteAsJsonAsync(new { success = false, errors = new[] { "Invalid token" } });
                }
                else
                {
                    await next();
                }
                Console.WriteLine($"{context.Request.Method} {path} -> {context.Response.StatusCode}");
            });
            app.UseWebSockets();
            app.Map("/cable", context => CableConnection.Handle(context, state));

            app.MapPost("/api/v1/plugins/connect", (JsonObject body) =>
            {
                state.Plugins[(string)body["machine_name"]] = body;
                var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                var iv = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                using var aes = Aes.Create();
                aes.Key = Encoding.UTF8.GetBytes(key);
                var credentials = JsonSerializer.SerializeToUtf8Bytes(new { login, password });
                return Results.Json(new
                {
                    success = true,
                    errors = Array.Empty<string>(),
                    key = $"{key}:{iv}",
                    credentials = Convert.ToBase64String(aes.EncryptCbc(credentials, Encoding.UTF8.GetBytes(iv))),
                    wallet_id = Guid.TryParse(app.Configuration["WalletId"], out var walletId) ? walletId : (Guid?)null,
                    pos_enabled = app.Configuration.GetValue("PosEnabled", true),
                    pos_address = app.Configuration["PosAddress"] ?? "127.0.0.1",
                    pos_port = app.Configuration.GetValue("PosPort", 9042),
                    restaurant_code = app.Configuration["RestaurantCode"] ?? "stub",
                    join_us_url = app.Configuration["JoinUsUrl"]
                });
            });
            app.MapPost("/api/v1/plugins/disconnect", (JsonObject body) =>
            {
                state.LastDisconnectMessage = (string)body["error_message"];
                Console.WriteLine($"disconnect: {state.LastDisconnectMessage}");
                return Results.Json(true);
            });
            app.MapPost("/api/v1/plugins/orders", (JsonObject body) =>
            {
                state.Orders[(Guid)body["Id"]] = body;
                return Success();
            });
            app.MapPost("/api/v2/plugins/bulk_orders", (JsonObject body) =>
            {
                var orders = body["orders"].AsArray();
                foreach (var order in orders)
                {
                    state.Orders[(Guid)order["Id"]] = order.AsObject();
                }
                foreach (var phone in body["order_phones"].AsArray())
                {
                    state.OrderPhones[(Guid)phone["id_order_withn_phone"]] = (string)phone["phone"];
                }
                state.BulkSizes.Enqueue(orders.Count);
                return Results.Json(new { success = true, errors = Array.Empty<string>(), total_orders = orders.Count });
            });
            app.MapPatch("/api/v1/plugins/orders/{id:guid}/guest", (Guid id, JsonObject body) =>
                ForOrder(state, id, () => state.GuestPhones[id] = (string)body["phone"]));
            app.MapPost("/api/v1/plugins/orders/max_sum", (JsonObject body) =>
            {
                var id = (Guid)body["order_id"];
                return ForOrder(state, id, () => state.BonusLimits[id] = (decimal)body["max_sum"]);
            });
            app.MapPatch("/api/v1/plugins/orders/{id:guid}/status_delete", (Guid id) =>
                ForOrder(state, id, () => state.DeletedOrders[id] = DateTime.UtcNow));
            app.MapPost("/stub/commands", async (JsonObject body) =>
            {
                var transactionId = Guid.NewGuid();
                var command = (string)body["command"];
                var data = new JsonObject
                {
                    ["transaction_id"] = transactionId,
                    ["args"] = new JsonObject
                    {
                        ["order_iiko_id"] = body["order_iiko_id"]?.DeepClone(),
                        ["guest_phone"] = body["guest_phone"]?.DeepClone()
                    }
                };
                foreach (var (connection, identifier) in state.Subscribers)
                {
                    object message = command == "update_pos_data"
                        ? new { content = new { command, data } }
                        : new { command, data = data.ToJsonString() };
                    await connection.Send(new { identifier, message });
                }
                return Results.Json(new { transaction_id = transactionId, subscribers = state.Subscribers.Count });
            });
            return app;
        }

        private static IResult Success()
        {
            return Results.Json(new { success = true, errors = Array.Empty<string>() });
        }

        /// <summary>
        /// Выполнить действие над известным заказом, иначе ответить 404
        /// </summary>
        private static IResult ForOrder(ServiceState state, Guid id, Action action)
        {
            if (!state.Orders.ContainsKey(id))
            {
                return Results.Json(new { success = false, errors = new[] { $"Order {id} not found" } }, statusCode: StatusCodes.Status404NotFound);
            }
            action();
            return Success();
        }
    }
}
