/*
 * Entity storing one product's decimal price within one price list, plus an external identifier
 * string.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    public class PriceListPrice : BaseEntity
    {
        public int PriceListId { get; set; }
        public int ProductId { get; set; }

        public decimal Price { get; set; }

        public string PriceListPriceExternalID { get; set; }
    }
}
