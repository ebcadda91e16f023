/*
 * Adds a StatusCode next to ResponseBase's fields; only code in this assembly can set it.
 */
using System.Net;

namespace Clients.EvbeNor.Models
{
    public class SetOrderResponse : ResponseBase
    {
        public HttpStatusCode StatusCode { get; internal set; }

        public SetOrderResponse() { }
    }
}
