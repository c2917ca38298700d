/*
 * Carries one link between a price list and a customer, with Guid ids, the list's code and an
 * optional order.
 */
using System;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceListCustomerMappingDTO
    {
        public Guid PriceListID { get; set; }

        public string PriceListCode { get; set; }

        public Guid CustomerID { get; set; }

        public int? Order { get; set; }
    }
}
