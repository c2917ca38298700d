/*
 * Carries a single image identifier string and nothing else.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs
{
    public class ImageIDDTO
    {
        public string ImageId { get; set; }

    }
}
