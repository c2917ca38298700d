/*
 * Stores a price level as a nopCommerce entity: name, code, one decimal price and an external
 * identifier string.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    /// <summary>
    /// Represents PriceLevel entity
    /// </summary>
    public class PriceLevel : BaseEntity
    {
        public string PriceLevelName { get; set; }
        public string PriceLevelCode { get; set; }
        public decimal PriceLevelPrice { get; set; }
        public string PriceLevelExternalId { get; set; }
    }
}
