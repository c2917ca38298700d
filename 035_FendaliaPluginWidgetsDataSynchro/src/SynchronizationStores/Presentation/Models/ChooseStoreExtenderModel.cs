/*
 * Carries data for the store extender picker on a store edit page. The posting controller reads
 * only StoreId and SelectedStoreExtenderId.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Presentation.Models
{
    public record ChooseStoreExtenderModel : BaseNopModel
    {
        /// <summary>
        /// The shop store whose edit page shows the picker.
        /// </summary>
        public int StoreId { get; set; }

        /// <summary>
        /// Holds an extender's ExternalID, not its database Id, because the controller matches on
        /// ExternalID.
        /// </summary>
        [NopResourceDisplayName("SelectedStoreExtenderId")]
        public string? SelectedStoreExtenderId { get; set; }

        /// <summary>
        /// This field and the three ID fields below describe the currently linked extender. The
        /// controller ignores them when the form is posted.
        /// </summary>
        [NopResourceDisplayName("ExternalID")]
        public string? ExternalID { get; set; }

        [NopResourceDisplayName("DefaultPriceListID")]
        public string? DefaultPriceListID { get; set; }

        [NopResourceDisplayName("DefaultPaymentID")]
        public string? DefaultPaymentID { get; set; }

        [NopResourceDisplayName("DefaultShippmentID")]
        public string? DefaultShippmentID { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is never null even when no extender exists.
        /// </summary>
        public List<StoreExtenderDropdownItemModel> StoreExtenders { get; set; }
            = new List<StoreExtenderDropdownItemModel>();
    }

    /// <summary>
    /// One picker option; its ExternalID is the value the controller expects in
    /// SelectedStoreExtenderId.
    /// </summary>
    public class StoreExtenderDropdownItemModel
    {
        /// <summary>
        /// Text zobrazený v selectu.
        /// </summary>
        public string? Text { get; set; }

        /// <summary>
        /// ExternalID StoreExtenderu
        /// </summary>
        public string? ExternalID { get; set; }

        public string? DefaultPriceListID { get; set; }
        public string? DefaultPaymentID { get; set; }
        public string? DefaultShippmentID { get; set; }
    }
}
