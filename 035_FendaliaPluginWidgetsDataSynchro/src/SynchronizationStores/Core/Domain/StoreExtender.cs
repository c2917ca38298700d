using Nop.Core;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain
{
    /// <summary>
    /// Links one nopCommerce store to a store record in the external system; ExternalID is the key
    /// the picker and controller match on.
    /// </summary>
    public class StoreExtender : BaseEntity
    {
        public string ExternalID { get; set; }
        public string ExternalName { get; set; }
        /// <summary>
        /// Zero means not linked to any shop; the controller resets replaced links to this value.
        /// </summary>
        public int NOPCStoreID { get; set; }

        /// <summary>
        /// Vychozi cenova skupina
        /// </summary>
        public string? DefaultPriceListID { get; set; }
        /// <summary>
        /// OPTIONAL - nazev Vychozi cenove skupiny - pro ucely zobrazeni na jine strane nez BE
        /// </summary>
        public string? DefaultPriceListName { get; set; }
        /// <summary>
        /// Externi ID skladu
        /// </summary>
        public string? DefaultStoreID { get; set; }
        /// <summary>
        /// OPTIONAL - nazev Externiho skladu - pro ucely zobrazeni na jine strane nez BE
        /// </summary>
        public string? DefaultStoreName { get; set; }
        /// <summary>
        /// Defaultni zpusob platby
        /// </summary>
        public string? DefaultPaymentID { get; set; }
        /// <summary>
        /// OPTIONAL - nazev defaultni platby - pro ucely zobrazeni na jine strane nez BE
        /// </summary>
        public string? DefaultPaymentName { get; set; }
        /// <summary>
        /// Defaultni zpusob doruceni
        /// </summary>
        public string? DefaultShippmentID { get; set; }
        /// <summary>
        /// OPTIONAL - nazev defaultniho doruceni - pro ucely zobrazeni na jine strane nez BE
        /// </summary>
        public string? DefaultShippmentName { get; set; }
    }
}
