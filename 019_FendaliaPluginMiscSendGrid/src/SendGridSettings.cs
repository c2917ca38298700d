/*
 * Holds the SendGrid options persisted by the platform's setting service and loaded per store by
 * the admin page and the sender; each property becomes its own stored setting that a store can
 * override.
 */
using Nop.Core.Configuration;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Fendalia.Plugin.Misc.SendGrid;

public class SendGridSettings : ISettings
{
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.ApiKey")]
    public string ApiKey { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.SuccessLogEnabled")]
    public bool SuccessLogEnabled { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.ErrorLogEnabled")]
    public bool ErrorLogEnabled { get; set; }
    /// <summary>
    /// When true, the sender mails only the TestEmail addresses, which are separated by semicolons.
    /// </summary>
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.IsTest")]
    public bool IsTest { get; set; }
    [NopResourceDisplayName("Plugins.Misc.SendGrid.Fields.TestEmail")]
    public string TestEmail { get; set; }
    
    #region Store Override

    public bool ApiKey_OverrideForStore { get; set; }
    public bool SuccessLogEnabled_OverrideForStore { get; set; }
    public bool ErrorLogEnabled_OverrideForStore { get; set; }
    public bool IsTest_OverrideForStore { get; set; }
    public bool TestEmail_OverrideForStore { get; set; }

    #endregion
}
