/*
 * Shared response shape in which Json.NET fills Errors from "errors" and IsSuccess from "success".
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Clients.EvbeNor.Models
{
    public class ResponseBase
    {
        [JsonProperty("errors")]
        public ReadOnlyCollection<string> Errors { get; set; }

        [JsonProperty("success")]
        public bool IsSuccess { get; set; }
    }
}
