using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Api.DTOs
{
    /// <summary>
    /// Stores is created empty so an envelope with no list deserialises to zero stores instead of
    /// null.
    /// </summary>
    public sealed class EnvelopeStoreDTO
    {
        public List<StoreDTO> Stores { get; set; }

        public EnvelopeStoreDTO()
        {
            Stores = new List<StoreDTO>();
        }
    }

    public sealed class StoreDTO
    {
        public string? Name { get; set; }
        /// <summary>
        /// Code je vlastně url pod jakou je store dostupný
        /// </summary>
        public string? Code { get; set; }
        /// <summary>
        /// Default NopCommerce id pricelistu
        /// </summary>
        public string? DefaultPriceListID { get; set; }
        /// <summary>
        /// Warehouse and shipping here pair with DefaultStoreID and DefaultShippmentID on
        /// StoreExtender; the names differ, so any mapping between them must be kept in step by
        /// hand.
        /// </summary>
        public string? DefaultWarehouseID { get; set; }
        public string? DefaultPaymentID { get; set; }
        public string? DefaultShippingID { get; set; }

        /// <summary>
        /// Obvykle mapuje na StoreExtender.ExternalID
        /// </summary>
        public string? ExternalId { get; set; }

        public string? Url { get; set; }

        /// <summary>
        /// OPTIONAL - ExternalName, pro ucely zobrazeni na jine strane nez BE
        /// </summary>
        public string? ExternalName { get; set; }

        /// <summary>
        /// OPTIONAL - Nazev default Pricelistu, pro ucely zobrazeni
        /// </summary>
        public string? DefaultPriceListName { get; set; }

        /// <summary>
        /// OPTIONAL - Nazev default skladu, pro ucely zobrazeni
        /// </summary>
        public string? DefaultWarehouseName { get; set; }

        /// <summary>
        /// OPTIONAL - Nazev default Platby, pro ucely zobrazeni
        /// </summary>
        public string? DefaultPaymentName { get; set; }

        /// <summary>
        /// OPTIONAL - Nazev default Doruceni, pro ucely zobrazeni
        /// </summary>
        public string? DefaultShippmentName { get; set; }
    }
}
