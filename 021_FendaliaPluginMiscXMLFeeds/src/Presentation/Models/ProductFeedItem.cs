using Nop.Core.Domain.Catalog;

namespace Fendalia.Plugin.Misc.XMLFeeds.Presentation.Models
{
    /// <summary>
    /// Položka produktu pro XML feed.
    /// </summary>
    public class ProductFeedItem
    {
        /// <summary>ID produktu v nopCommerce.</summary>
        public int Id { get; set; }

        /// <summary>ID dodací doby.</summary>
        public int DeliveryDateId { get; set; }

        /// <summary>Typ produktu (jednoduchý, seskupený, atd.).</summary>
        public ProductType ProductType { get; set; }

        /// <summary>SKU (kód produktu).</summary>
        public string Sku { get; set; }

        /// <summary>GTIN/EAN.</summary>
        public string Gtin { get; set; }
    }
}
