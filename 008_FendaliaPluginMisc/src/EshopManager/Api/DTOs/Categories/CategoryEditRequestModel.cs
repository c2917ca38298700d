/*
 * Request body for editing a category: its Id and Name.
 */
namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class CategoryEditRequestModel
{
    public int Id { get; set; }

    public string Name { get; set; }
}
