/*
 * Wraps an Order as Model; the parameterless constructor creates an empty Order.
 */
namespace TalroVia.Service.Entity
{
    public class OrderEx
    {
        public OrderEx()
        {
            Model = new Order();
        }
        public OrderEx(Order model)
        {
            Model = model;
        }

        public Order Model { get; set; }
    }
}
