using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Categories;

public class CategoryBulkOperationItemResultDto : ResultModel
{
    public int CategoryId { get; set; }

    /// <summary>
    /// Pocet zaznamu, ktere skutecne vytvorene / zmenene single operaci.
    /// </summary>
    public int AffectedCount { get; set; }
}
