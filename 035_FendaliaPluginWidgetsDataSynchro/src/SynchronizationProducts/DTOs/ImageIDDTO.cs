/*
 * Wraps a single image identifier string, which may be null.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    public class ImageIDDTO
    {
        public string? ImageId { get; set; }
    }
}
