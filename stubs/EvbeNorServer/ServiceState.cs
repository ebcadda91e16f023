// Заглушка сервиса EvbeNor: состояние, которое сервис хранит в памяти.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace EvbeNorServer
{
    /// <summary>
    /// Данные заглушки сервиса EvbeNor
    /// </summary>
    public class ServiceState
    {
        /// <summary>
        /// Тела запросов подключения плагинов по machine_name
        /// </summary>
        public ConcurrentDictionary<string, JsonObject> Plugins { get; } = new();

        public ConcurrentDictionary<Guid, JsonObject> Orders { get; } = new();

        /// <summary>
        /// Телефоны из order_phones групповой отправки
        /// </summary>
        public ConcurrentDictionary<Guid, string> OrderPhones { get; } = new();

        public ConcurrentDictionary<Guid, string> GuestPhones { get; } = new();

        public ConcurrentDictionary<Guid, decimal> BonusLimits { get; } = new();

        public ConcurrentDictionary<Guid, DateTime> DeletedOrders { get; } = new();

        /// <summary>
        /// Число заказов в каждом групповом запросе
        /// </summary>
        public ConcurrentQueue<int> BulkSizes { get; } = new();

        public string LastDisconnectMessage { get; set; }

        /// <summary>
        /// Данные сообщений "message", полученных от плагинов по ActionCable
        /// </summary>
        public ConcurrentQueue<JsonObject> CableMessages { get; } = new();

        /// <summary>
        /// Подписанные на канал соединения и их identifier
        /// </summary>
        public ConcurrentDictionary<CableConnection, string> Subscribers { get; } = new();
    }
}
