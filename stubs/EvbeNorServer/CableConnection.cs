// Заглушка сервиса EvbeNor: соединение канала ActionCable (welcome, ping, confirm_subscription, приём "message").
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EvbeNorServer
{
    /// <summary>
    /// WebSocket-соединение плагина с каналом ActionCable
    /// </summary>
    public class CableConnection
    {
        private readonly WebSocket _socket;
        private readonly SemaphoreSlim _sendLock = new(1, 1);

        private CableConnection(WebSocket socket)
        {
            _socket = socket;
        }

        public static async Task Handle(HttpContext context, ServiceState state)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            var connection = new CableConnection(socket);
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted);
            try
            {
                await connection.Send(new { type = "welcome" });
                _ = connection.Ping(stop.Token);
                string text;
                while ((text = await connection.Receive()) != null)
                {
                    var message = JsonNode.Parse(text);
                    // Only subscribe and message are handled, and any other command is ignored.
                    // Rails ActionCable also handles unsubscribe, but here an unsubscribed
                    // connection stays in Subscribers until its socket closes. Any identifier is
                    // confirmed without a channel check.
                    switch ((string)message["command"])
                    {
                        case "subscribe":
                            state.Subscribers[connection] = (string)message["identifier"];
                            await connection.Send(new { identifier = (string)message["identifier"], type = "confirm_subscription" });
                            break;
                        case "message":
                            state.CableMessages.Enqueue(JsonNode.Parse((string)message["data"]).AsObject());
                            Console.WriteLine($"cable message: {message["data"]}");
                            break;
                    }
                }
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                stop.Cancel();
                state.Subscribers.TryRemove(connection, out _);
            }
        }

        public async Task Send(object message)
        {
            await _sendLock.WaitAsync();
            try
            {
                await _socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Получить текстовое сообщение; null, когда соединение закрыто
        /// </summary>
        private async Task<string> Receive()
        {
            var buffer = new byte[8192];
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await _socket.ReceiveAsync(buffer, CancellationToken.None);
                message.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);

            if (result.MessageType != WebSocketMessageType.Close)
            {
                return Encoding.UTF8.GetString(message.ToArray());
            }
            await _sendLock.WaitAsync();
            try
            {
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
            return null;
        }

        private async Task Ping(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromSeconds(3), token);
                    await Send(new { type = "ping", message = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
