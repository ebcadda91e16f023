/*
 * Adds the order count, read from the JSON field "total_orders", to ResponseBase.
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class SetOrdersResponse : ResponseBase
    {
        [JsonProperty("total_orders")]
        public int TotalOrders { get; set; }
    }
}
