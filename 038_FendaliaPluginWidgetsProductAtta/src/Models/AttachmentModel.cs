/*
 * Holds one attachment's ID, file name, description and raw file bytes.
 */
namespace Fendalia.Plugin.Widgets.ProductAttachments.Models;
public class AttachmentModel
{
    public int Id { get; set; }
    public string FileName { get; set; }
    public string Description { get; set; }
    public byte[] BinaryData { get; set; }
}
