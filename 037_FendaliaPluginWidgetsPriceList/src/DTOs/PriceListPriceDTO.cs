/*
 * Carries one product's price in one price list, naming the product by Guid and part number, and
 * the list by Guid and code.
 */
using System;

namespace Fendalia.Plugin.Widgets.PriceList.DTOs
{
    public sealed class PriceListPriceDTO
    {
        public Guid PriceListPriceID { get; set; }

        public Guid PriceListID { get; set; }

        public Guid ProductID { get; set; }

        public string PartNumber { get; set; }

        public string PriceListCode { get; set; }

        public decimal Price { get; set; }
    }
}
