/*
 * Carries the configuration form between SendGridController and SendGridAdminService.
 * ActiveStoreScopeConfiguration holds the store scope the page was built for, which is 0 for all
 * stores. Each _OverrideForStore flag records whether that field holds its own value in the chosen
 * store.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.SendGrid.Presentation.Models;

public record ConfigurationModel : BaseNopModel
{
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
    
    /// <summary>
    /// On save, a true flag writes the field for the current store. A false flag removes any value
    /// stored for that store, so the all-stores value applies again.
    /// </summary>
    public bool ApiKey_OverrideForStore { get; set; }
    public bool CustomEmail_OverrideForStore { get; set; }
    public bool SuccessLogEnabled_OverrideForStore { get; set; }
    public bool ErrorLogEnabled_OverrideForStore { get; set; }
    public bool IsTest_OverrideForStore { get; set; }
    public bool TestEmail_OverrideForStore { get; set; }
}
