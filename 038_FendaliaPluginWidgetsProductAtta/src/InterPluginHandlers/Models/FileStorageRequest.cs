namespace Fendalia.Plugin.Widgets.ProductAttachments.InterPluginHandlers.Models;
/// <summary>
/// Request passed between plugins for storing, loading or deleting a file; every field is optional.
/// </summary>
public class FileStorageRequest
{
    public int? ProductId { get; set; }
    public string? ExternalId { get; set; }
    public string? FileName { get; set; }
    public string? FileExtension { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// Optional: For deleting from external provider
    /// Each implementing plugin can identify the provider to use from this,
    /// and load the correct file storage facade for deletion.
    /// </summary>
    public string? ObjectKey { get; set; }

    /// <summary>
    /// Optional: For saving to internal storage
    /// </summary>
    public byte[]? BinaryData { get; set; }
}
