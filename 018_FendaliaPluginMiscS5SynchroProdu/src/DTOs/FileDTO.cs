/*
 * Carries one product document: its bytes, name, extension, object type name and identifiers.
 */
namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public class FileDTO
{
    public Guid FileID { get; set; }
    public byte[] FileImage { get; set; }
    public string FileName { get; set; }
    public string ObjectTypeName { get; set; }
    public Guid AttachmanetTypeId { get; set; }
    public string FileExtension { get; set; }
}
