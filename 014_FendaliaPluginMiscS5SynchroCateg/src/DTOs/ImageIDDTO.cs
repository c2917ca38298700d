/*
 * Wraps a single image GUID to send as an image lookup request.
 */
namespace Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;

public class ImageIDDTO
{
    public Guid ImageId { get; set; }
}
