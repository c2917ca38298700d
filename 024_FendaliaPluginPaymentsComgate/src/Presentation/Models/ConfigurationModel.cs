/*
 * Carries the Comgate payment settings between the admin configuration page and the settings
 * store: merchant identifier and secret, gateway URL, test-mode flag, return URLs for paid,
 * cancelled, pending and result, and customer-facing texts and titles. Each setting has a matching
 * _OverrideForStore flag, which follows the nopCommerce multi-store pattern of recording whether a
 * value is kept for one store or taken from the shared default. Field labels come from locale
 * resources through NopResourceDisplayName, and deriving from BaseNopModel lets the record take
 * part in Nop model binding.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Payments.Comgate.Presentation.Models;

/// <summary>
/// Represents plugin configuration model
/// </summary>
public record ConfigurationModel : BaseNopModel
{
    #region Ctor

    public ConfigurationModel()
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Identifies the store scope being edited, which tells the _OverrideForStore flags below which
    /// store they refer to.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.Identifier")]
    public string Identifier { get; set; }
    /// <summary>
    /// Every setting below is paired with a flag like this one: when true, its value is saved for
    /// the store in ActiveStoreScopeConfiguration instead of the shared default.
    /// </summary>
    public bool Identifier_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.Secret")]
    public string Secret { get; set; }
    public bool Secret_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.Url")]
    public string Url { get; set; }
    public bool Url_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.IsTest")]
    public bool IsTest { get; set; }
    public bool IsTest_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.UrlPaid")]
    public string UrlPaid { get; set; }
    public bool UrlPaid_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.UrlCancelled")]
    public string UrlCancelled { get; set; }
    public bool UrlCancelled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.UrlPending")]
    public string UrlPending { get; set; }
    public bool UrlPending_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.UrlResult")]
    public string UrlResult { get; set; }
    public bool UrlResult_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.MethodDescription")]
    public string MethodDescription { get; set; }
    public bool MethodDescription_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.CancelledText")]
    public string CancelledText { get; set; }
    public bool CancelledText_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.PendingText")]
    public string PendingText { get; set; }
    public bool PendingText_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.CancelledTitle")]
    public string CancelledTitle { get; set; }
    public bool CancelledTitle_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.PendingTitle")]
    public string PendingTitle { get; set; }
    public bool PendingTitle_OverrideForStore { get; set; }
    
    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.SkipInfo")]
    public bool SkipInfo { get; set; }
    public bool SkipInfo_OverrideForStore { get; set; }
    
    [NopResourceDisplayName("Plugins.Misc.MyPlugin.Fields.InfoText")]
    public bool InfoText { get; set; }
    public bool InfoText_OverrideForStore { get; set; }

    #endregion
}
