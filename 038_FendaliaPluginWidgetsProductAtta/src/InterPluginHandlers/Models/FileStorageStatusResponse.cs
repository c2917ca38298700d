/*
 * Reports whether file storage is enabled and which provider is in use.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;

public class FileStorageStatusResponse
{
    public bool Enabled { get; set; }
    public string? Provider { get; set; }
}
