/*
 * Request body for creating a category, optionally under a parent.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories
{
    public class CreateCategoryRequestModel
    {
        public string Name { get; set; } = null!;

        public int? ParentCategoryId { get; set; }
    }
}
