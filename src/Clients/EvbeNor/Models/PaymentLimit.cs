/*
 * Holds the maximum and minimum payment sums, mapped from the camelCase JSON keys maxSum and
 * minSum.
 */
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class PaymentLimit
    {
        [JsonProperty("maxSum")] 
        public decimal MaxSum { get; set; }

        [JsonProperty("minSum")] 
        public decimal MinSum { get; set; }
    }
}
