/*
 * Order payload exchanged with the external system, carrying its lines in OrderItems, which starts
 * as an empty list. It also holds an error message and a status, and the OrderedByOZ flag defaults
 * to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs
{
    public class OrderDTO
    {
        /// <summary>
        /// Required also fails on empty or whitespace-only strings, and the same holds for
        /// CustomerID and OrderExternalID.
        /// </summary>
        [Required]
        public string OrderNumber { get; set; }
        public int OrderID { get; set; }
        [Required]
        public string CustomerID { get; set; }
        public string CustomerParentID { get; set; }
        public string DeliveryCustomerID { get; set; }
        public DateTime OrderDate { get; set; }
        public string Note { get; set; }
        public string InternalNote { get; set; }
        [Required]
        public string OrderExternalID { get; set; }
        public List<OrderItemDTO> OrderItems { get; set; } = new List<OrderItemDTO>();
        public string ErrorMessage { get; set; }
        public string Unit { get; set; }
        public bool OrderedByOZ { get; set; } = false;
        public string OzErpID { get; set; }
        public OrderStatusType Status { get; set; }
    }
}
