/*
 * Holds one image returned by the ERP: its ID, raw bytes, file name and extension.
 */
namespace Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;

public sealed class ImageDTO
{
    public Guid FileID { get; set; }
    public byte[] FileImage { get; set; }
    public string FileName { get; set; }
    public string FileExtension { get; set; }
}
