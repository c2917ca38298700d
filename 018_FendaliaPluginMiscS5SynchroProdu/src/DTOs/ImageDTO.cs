/*
 * Carries one product picture as raw bytes, with its identifier, name and extension.
 */
namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public sealed class ImageDTO
{
    public Guid FileID { get; set; }
    public byte[] FileImage { get; set; }
    public string FileName { get; set; } 
    public string FileExtension { get; set; }
}
