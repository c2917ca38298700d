/*
 * Carries the settings form between the admin service and the view: one value per setting, plus a
 * matching flag telling whether that value is stored for the selected store rather than shared.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.SendGrid.Models;

public record ConfigurationModel : BaseNopModel
{
    /// <summary>
    /// The admin store scope the form was prepared for; override flags are filled only when it is
    /// above zero.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.ApiKey")]
    public string ApiKey { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.CustomEmail")]
    public string CustomEmail { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.SuccessLogEnabled")]
    public bool SuccessLogEnabled { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.ErrorLogEnabled")]
    public bool ErrorLogEnabled { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.IsTest")]
    public bool IsTest { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.TestEmail")]
    public string TestEmail { get; set; }

    #region Override

    /// <summary>
    /// Bound from the form and passed to the per-store save, which keeps or removes the
    /// store-specific value.
    /// </summary>
    public bool ApiKey_OverrideForStore { get; set; }
    public bool CustomEmail_OverrideForStore { get; set; }
    public bool SuccessLogEnabled_OverrideForStore { get; set; }
    public bool ErrorLogEnabled_OverrideForStore { get; set; }
    public bool IsTest_OverrideForStore { get; set; }
    public bool TestEmail_OverrideForStore { get; set; }

    #endregion
}
