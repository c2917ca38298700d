/*
 * Carries the payment plugin's admin settings between the configuration page and its controller.
 * Each setting appears as a value plus a matching `_OverrideForStore` flag, so one form can edit
 * both the shared defaults and the values for a single store. `NopResourceDisplayName` keys look
 * up the field labels from localization resources rather than hard-coding text. `Locales` holds
 * the per-language copies of translatable fields, which is what `ILocalizedModel` requires.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Payments.QRPayment.Presentation.Models
{
    public record ConfigurationModel : BaseNopModel, ILocalizedModel<ConfigurationLocalizedModel>
    {
        #region Ctor

        /// <summary>
        /// Starts `Locales` empty so that views and model binding can loop over it or add language
        /// entries without checking for null first.
        /// </summary>
        public ConfigurationModel()
        {
            // For an `IList<T>` target, the collection expression `[]` creates a new `List<T>`, so
            // each model instance gets its own list and nothing is shared between instances.
            Locales = [];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Holds one entry per language for the fields that are translated. An empty list means no
        /// per-language values have been loaded.
        /// </summary>
        public IList<ConfigurationLocalizedModel> Locales { get; set; }

        /// <summary>
        /// From here on, every setting is followed by a bool named after it with
        /// `_OverrideForStore`. That flag records whether the value applies to the store being
        /// edited rather than being inherited, so a new setting needs both properties.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.PaymentMethodEnabled")]
        public bool PaymentMethodEnabled { get; set; }
        public bool PaymentMethodEnabled_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.ShowInstructionsAfterOrder")]
        public bool ShowInstructionsAfterOrder { get; set; }
        public bool ShowInstructionsAfterOrder_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.ShowInstructionsInOrderDetail")]
        public bool ShowInstructionsInOrderDetail { get; set; }
        public bool ShowInstructionsInOrderDetail_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.UseQR")]
        public bool UseQR { get; set; }
        public bool UseQR_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.ShowQRAfterOrder")]
        public bool ShowQRAfterOrder { get; set; }
        public bool ShowQRAfterOrder_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.ShowQRInOrderDetail")]
        public bool ShowQRInOrderDetail { get; set; }
        public bool ShowQRInOrderDetail_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.UseFallbackWidgetZone")]
        public bool UseFallbackWidgetZone { get; set; }
        public bool UseFallbackWidgetZone_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.QRSize")]
        public string QRSize { get; set; }
        public bool QRSize_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.QRMessage")]
        public string QRMessage { get; set; }
        public bool QRMessage_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.MethodName")]
        public string MethodName { get; set; }
        public bool MethodName_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.ShortDescription")]
        public string ShortDescription { get; set; }
        public bool ShortDescription_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.MethodDescription")]
        public string MethodDescription { get; set; }
        public bool MethodDescription_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.CheckoutInfo")]
        public string CheckoutInfo { get; set; }
        public bool CheckoutInfo_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.AdditionalInfo")]
        public string AdditionalInfo { get; set; }
        public bool AdditionalInfo_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.SkipInfo")]
        public bool SkipInfo { get; set; }
        public bool SkipInfo_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.BankAccountNumber")]
        public string BankAccountNumber { get; set; }
        public bool BankAccountNumber_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.BankCode")]
        public string BankCode { get; set; }
        public bool BankCode_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.ReceiverName")]
        public string ReceiverName { get; set; }
        public bool ReceiverName_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.AllowFee")]
        public bool AllowFee { get; set; }
        public bool AllowFee_OverrideForStore { get; set; }

        /// <summary>
        /// Also a string: no parsing or range check happens here, and this model does not tie it to
        /// `AllowFee`.
        /// </summary>
        [NopResourceDisplayName("Plugins.Payments.QRPayment.Fields.Fee")]
        public string Fee { get; set; }
        public bool Fee_OverrideForStore { get; set; }

        /// <summary>
        /// Identifies the store scope the form is editing, and the override flags above only matter
        /// relative to this scope. Changing it without reloading the values would pair one store's
        /// values with another scope.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        #endregion
    }
}
