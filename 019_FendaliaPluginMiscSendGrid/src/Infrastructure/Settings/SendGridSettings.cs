/*
 * Stores the plugin's options through nopCommerce's ISettings mechanism, with display labels taken
 * from locale resources. SendGridAdminService loads the settings for a store scope into the admin
 * form and writes the posted values back, field by field.
 */
using Nop.Core.Configuration;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.SendGrid.Infrastructure.Settings;

public class SendGridSettings : ISettings
{
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.ApiKey")]
    public string ApiKey { get; set; }

    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.SuccessLogEnabled")]
    public bool SuccessLogEnabled { get; set; }

    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.ErrorLogEnabled")]
    public bool ErrorLogEnabled { get; set; }

    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.IsTest")]
    public bool IsTest { get; set; }

    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.TestEmail")]
    public string TestEmail { get; set; }
    
    /// <summary>
    /// The admin service reads and writes override flags on ConfigurationModel rather than on these
    /// properties.
    /// </summary>
    public bool ApiKey_OverrideForStore { get; set; }
    public bool SuccessLogEnabled_OverrideForStore { get; set; }
    public bool ErrorLogEnabled_OverrideForStore { get; set; }
    public bool IsTest_OverrideForStore { get; set; }
    public bool TestEmail_OverrideForStore { get; set; }
}
