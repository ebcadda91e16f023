// Замена пакета Awesome.ActionCable: аргументы событий WebSocket-соединения.
using System;

namespace Awesome.ActionCable.Events
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class CloseEventArgs : EventArgs
    {
        public CloseEventArgs(ushort code, string reason)
        {
            Code = code;
            Reason = reason;
        }

        public ushort Code { get; }

        public string Reason { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public string Message => Exception.Message;
    }
}
