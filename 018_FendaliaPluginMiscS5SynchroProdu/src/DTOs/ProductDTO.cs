/*
 * Describes one product as posted to the sync route: identity, text, pricing, stock, and nested
 * units, pictures, documents, category assignments and variant attributes.
 */
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

public class ProductDTO
{
    /// <summary>
    /// With [ApiController], a product missing Name, ExternalERPID or PartNumber fails model
    /// validation and gets an automatic 400 before the action runs.
    /// </summary>
    [Required]
    public string Name { get; set; }
    [Required]
    public string ExternalERPID { get; set; }
    [Required]
    public string PartNumber { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// Defaults to Guid.Empty when the payload omits it.
    /// </summary>
    public Guid ImageID { get; set; }
    public string DocumentIds { get; set; }
    public string PairCode { get; set; }
    public decimal Price { get; set; }
    /// <summary>
    /// Nullable, so an absent old price stays distinct from zero.
    /// </summary>
    public decimal? OldPrice { get; set; }
    public int StockQuantity { get; set; }

    public List<UnitDTO> Units { get; set; } = new List<UnitDTO>();
    public List<ImageDTO> Pictures { get; set; } = new List<ImageDTO>();
    public List<FileDTO> Documents { get; set; } = new List<FileDTO>();
    public List<ProductToCategoryAssignmentDTO> Categories { get; set; } = new List<ProductToCategoryAssignmentDTO>();
    public Dictionary<string, string> VariantAttributes { get; set; } = new Dictionary<string, string>();



    /// <summary>
    /// Every instance starts with empty, non-null collections, so code reading them needs no null
    /// check on a fresh object.
    /// </summary>
    public ProductDTO()
    {
        Units = new List<UnitDTO>();
        Categories = new List<ProductToCategoryAssignmentDTO>();
        Pictures = new List<ImageDTO>();
        Documents = new List<FileDTO>();
    }
}
