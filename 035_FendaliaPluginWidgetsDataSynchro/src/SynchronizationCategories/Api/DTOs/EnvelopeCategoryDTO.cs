/*
 * Wraps a list of category records; the constructor leaves Categories null until it is set.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs
{
    public sealed class EnvelopeCategoryDTO
    {
        public List<CategoryDTO> Categories { get; set; }
        public EnvelopeCategoryDTO() { }
    }
}
