// Замена пакета Awesome.ActionCable: интерфейс WebSocket-соединения с теми членами, которые вызывает ActionClient.
using System;
using System.Security.Authentication;
using Awesome.ActionCable.Events;

namespace Awesome.ActionCable
{
    /// <summary>
    /// WebSocket-соединение
    /// </summary>
    public interface IWebSocket
    {
        event EventHandler<MessageEventArgs> OnMessage;
        event EventHandler<CloseEventArgs> OnClose;
        event EventHandler<ErrorEventArgs> OnError;
        event EventHandler OnOpen;

        /// <summary>
        /// Открыто ли соединение
        /// </summary>
        bool IsAlive { get; }

        Uri Url { get; }

        string Origin { get; set; }

        /// <summary>
        /// Токен, отправляемый в заголовке Authorization при подключении
        /// </summary>
        string Token { get; set; }

        SslConfiguration SslConfiguration { get; }

        void Connect();

        void Close();

        void Send(string data);

        /// <summary>
        /// Сбросить счётчик неудачных подключений
        /// </summary>
        void ResetRetryCountForConnect();
    }

    /// <summary>
    /// Настройки SSL соединения
    /// </summary>
    public class SslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }
    }
}
