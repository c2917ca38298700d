/*
 * Stores a price list as a nopCommerce entity: name, code, a default flag and an external
 * identifier string.
 */
using Nop.Core;

namespace Fendalia.Plugin.Widgets.PriceList.Domain
{
    /// <summary>
    /// Represents PriceList entity
    /// </summary>
    public class PriceList : BaseEntity
    {
        public string PriceListName { get; set; }
        public string PriceListCode { get; set; }
        public bool IsDefault { get; set; }
        public string PriceListExternalId { get; set; }
    }
}
