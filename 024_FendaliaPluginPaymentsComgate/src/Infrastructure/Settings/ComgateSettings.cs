/*
 * Holds the Comgate settings that the setting service stores; installation saves defaults, and
 * payment creation loads them by the order's store id.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Payments.Comgate.Infrastructure.Settings;

public class ComgateSettings : ISettings
{
    public string Identifier { get; set; }

    /// <summary>
    /// Sent with Identifier, as merchant and secret, in the JSON body posted to Url; IsTest becomes
    /// the "1" or "0" test flag.
    /// </summary>
    public string Secret { get; set; }

    public string Url { get; set; }

    public bool IsTest { get; set; }

    public string UrlPaid { get; set; }

    public string UrlCancelled { get; set; }

    public string UrlPending { get; set; }
    
    public string UrlResult { get; set; }
    
    public string MethodDescription { get; set; }
    
    // Info text
    public string CancelledText { get; set; }
    public string PendingText { get; set; }
    public string CancelledTitle { get; set; }
    public string PendingTitle { get; set; }
    
    public bool SkipInfo { get; set; }
    public string InfoText { get; set; }
}
