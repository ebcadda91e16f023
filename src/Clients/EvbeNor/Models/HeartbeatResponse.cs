/*
 * Response type that adds nothing to ResponseBase's errors and success fields.
 */
namespace Clients.EvbeNor.Models
{
    public class HeartbeatResponse : ResponseBase
    {
        public HeartbeatResponse() {}
    }
}
