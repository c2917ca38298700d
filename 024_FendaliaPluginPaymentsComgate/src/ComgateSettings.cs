/*
 * Holds the gateway credentials, endpoint, test flag, return URLs and checkout texts that
 * nopCommerce persists as settings. InstallAsync seeds them, and the plugin reads Identifier,
 * Secret, Url, IsTest, SkipInfo and MethodDescription.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Payments.Comgate;

public class ComgateSettings : ISettings
{
    //settings
    public string Identifier { get; set; }
    public string Secret { get; set; }
    public string Url { get; set; }
    
    /// <summary>
    /// Sent to the gateway as "1" when true and "0" otherwise.
    /// </summary>
    public bool IsTest { get; set; }

    //odpoved banky
    public string UrlPaid { get; set; }
    public string UrlCancelled { get; set; }
    public string UrlPending { get; set; }
    public string UrlResult { get; set; }
    
    //popisky
    public string MethodDescription { get; set; }
    
    //flash upozorneni na stranku po navratu z banky
    public string CancelledText { get; set; }
    public string PendingText { get; set; }
    //titles
    public string CancelledTitle { get; set; }
    public string PendingTitle { get; set; }
    
    //volby při platbě
    public bool SkipInfo { get; set; }
    public string InfoText { get; set; }


}
