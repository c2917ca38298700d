namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;
/// <summary>
/// Result of a save or update sent between plugins; ObjectKey and Provider identify an externally
/// stored file.
/// </summary>
public class FileStorageResponse
{
    public bool Success { get; set; }          // Whether the save/update was successful
    public bool Enabled { get; set; }          // Whether the storage provider is enabled
    public bool StoredExternally { get; set; } // True if the file was stored externally (e.g., in an external storage provider)
    public string? ErrorMessage { get; set; }  // Error message if the operation failed
    public string? Provider { get; set; }
    public string? ObjectKey { get; set; }
}
