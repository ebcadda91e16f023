// Замена пакета Awesome.ActionCable: WebSocket-соединение на System.Net.WebSockets.ClientWebSocket.
using System;
using MemoryStream = System.IO.MemoryStream;
using System.Net;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Awesome.ActionCable.Events;

namespace Awesome.ActionCable
{
    /// <summary>
    /// WebSocket-соединение с сервером ActionCable
    /// </summary>
    public class WebSocket : IWebSocket
    {
        private const int MaxRetryCountForConnect = 10;
        private readonly object _sendLock = new object();
        private ClientWebSocket _socket;
        private int _retryCountForConnect;

        public WebSocket(string url)
        {
            Url = new Uri(url);
        }

        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler OnOpen;

        public bool IsAlive => _socket?.State == WebSocketState.Open;

        public Uri Url { get; }

        public string Origin { get; set; }

        public string Token { get; set; }

        public SslConfiguration SslConfiguration { get; } = new SslConfiguration();

        /// <summary>
        /// Подключиться; при ошибке вызывается OnError и увеличивается счётчик неудачных подключений
        /// </summary>
        public void Connect()
        {
            if (_retryCountForConnect >= MaxRetryCountForConnect)
            {
                OnError?.Invoke(this, new ErrorEventArgs(new InvalidOperationException("Превышено число попыток подключения.")));
                return;
            }

            var socket = new ClientWebSocket();
            try
            {
                if (!string.IsNullOrEmpty(Origin))
                {
                    socket.Options.SetRequestHeader("Origin", Origin);
                }
                if (!string.IsNullOrEmpty(Token))
                {
                    socket.Options.SetRequestHeader("Authorization", Token);
                }
                if (Url.Scheme == "wss" && SslConfiguration.EnabledSslProtocols != SslProtocols.None)
                {
                    // Действует на .NET Framework; на .NET Core протокол выбирает система
                    ServicePointManager.SecurityProtocol = (SecurityProtocolType)SslConfiguration.EnabledSslProtocols;
                }
                socket.ConnectAsync(Url, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                _retryCountForConnect++;
                socket.Dispose();
                OnError?.Invoke(this, new ErrorEventArgs(e));
                return;
            }

            _socket?.Dispose();
            _socket = socket;
            OnOpen?.Invoke(this, EventArgs.Empty);
            Task.Run(() => Receive(socket));
        }

        public void Close()
        {
            lock (_sendLock)
            {
                if (IsAlive)
                {
                    _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).GetAwaiter().GetResult();
                }
            }
        }

        public void Send(string data)
        {
            lock (_sendLock)
            {
                if (!IsAlive)
                {
                    OnError?.Invoke(this, new ErrorEventArgs(new InvalidOperationException("Соединение не открыто.")));
                    return;
                }
                var bytes = Encoding.UTF8.GetBytes(data);
                _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
            }
        }

        public void ResetRetryCountForConnect()
        {
            _retryCountForConnect = 0;
        }

        /// <summary>
        /// Принимать сообщения, пока соединение открыто
        /// </summary>
        private async Task Receive(ClientWebSocket socket)
        {
            var buffer = new byte[8192];
            try
            {
                while (true)
                {
                    using (var message = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            message.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            if (socket.State == WebSocketState.CloseReceived)
                            {
                                lock (_sendLock)
                                {
                                    socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).GetAwaiter().GetResult();
                                }
                            }
                            OnClose?.Invoke(this, new CloseEventArgs((ushort)(result.CloseStatus ?? WebSocketCloseStatus.Empty), result.CloseStatusDescription));
                            return;
                        }
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            OnMessage?.Invoke(this, new MessageEventArgs(Encoding.UTF8.GetString(message.ToArray())));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs(e));
                OnClose?.Invoke(this, new CloseEventArgs(1006, e.Message));
            }
        }
    }
}
