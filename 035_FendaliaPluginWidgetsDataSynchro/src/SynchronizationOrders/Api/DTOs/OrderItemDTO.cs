/*
 * One order line. Quantity is a decimal so fractional amounts fit, and the product is identified
 * by part number and external ID. The parent order is referenced by both its internal and its
 * external ID.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs
{
    public class OrderItemDTO
    {
        public int OrderID { get; set; }
        public int OrderItemID { get; set; }
        public decimal Quantity { get; set; }
        public string Partnumber { get; set; }
        public string Name { get; set; }
        public string ProductExternalID { get; set; }
        public string UnitName { get; set; }
        public string OrderExternalID { get; set; }
        public string OrderItemExternalID { get; set; }
        public OrderItemDTO()
        {
        }
    }
}
