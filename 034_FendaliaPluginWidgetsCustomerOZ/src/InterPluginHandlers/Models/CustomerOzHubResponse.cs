/*
 * Result the hub handler serializes back to the caller; Provider defaults to "CustomerOZ".
 */
namespace Fendalia.Plugin.Widgets.CustomerOZ.InterPluginHandlers.Models;

public class CustomerOzHubResponse
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public string Provider { get; set; } = "CustomerOZ";
}
