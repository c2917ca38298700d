/*
 * Holds a single image identifier as a Guid, its only member.
 */
namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public class ImageIDDTO
{
    public Guid ImageId { get; set; }
}
