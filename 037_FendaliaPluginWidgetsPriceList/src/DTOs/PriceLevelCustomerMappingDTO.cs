/*
 * Carries one link between a price level and a customer, with Guid ids, the level's code and an
 * optional order.
 */
using System;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceLevelCustomerMappingDTO
    {
        public Guid PriceLevelID { get; set; }

        public string PriceLevelCode { get; set; }

        public Guid CustomerID { get; set; }

        public int? Order { get; set; }
    }
}
