// Замена пакета Awesome.ActionCable: модели сообщений ActionCable в том виде, в каком их читает ActionClient.
using System;
using Newtonsoft.Json;

namespace Awesome.ActionCable.Models
{
    /// <summary>
    /// Сообщение канала (поле "message" переименовывается клиентом в "context")
    /// </summary>
    public class CommandObject
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("context")]
        public CommandContext Context { get; set; }
    }

    public class CommandContext
    {
        [JsonProperty("command")]
        public string Command { get; set; }

        /// <summary>
        /// Данные команды: строка с JSON объекта <see cref="DataObject"/>
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("content")]
        public CommandContent Content { get; set; }
    }

    public class CommandContent
    {
        [JsonProperty("command")]
        public string Command { get; set; }

        [JsonProperty("data")]
        public DataObject Data { get; set; }
    }

    /// <summary>
    /// Данные команды
    /// </summary>
    public class DataObject
    {
        [JsonProperty("transaction_id")]
        public Guid TransactionId { get; set; }

        [JsonProperty("args")]
        public DataArgs Args { get; set; }
    }

    public class DataArgs
    {
        [JsonProperty("order_iiko_id")]
        public Guid OrderIikoId { get; set; }

        [JsonProperty("guest_phone")]
        public string GuestPhone { get; set; }
    }
}
