using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Products;

public class ProductBulkOperationItemResultDto : ResultModel
{
    public int ProductId { get; set; }

    /// <summary>
    /// Pocet zaznamu, ktere skutecne vytvorene / zmenene single operaci.
    /// </summary>
    public int AffectedCount { get; set; }
}
