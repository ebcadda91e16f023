/*
 * Empty model with only a parameterless constructor and no properties.
 */
namespace Clients.EvbeNor.Models
{
    public class DeleteOrderData
    {
        public DeleteOrderData()
        {
        }
    }
}
