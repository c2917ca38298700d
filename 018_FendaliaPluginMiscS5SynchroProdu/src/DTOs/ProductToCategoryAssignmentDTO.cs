/*
 * Pairs a product Guid with a category Guid for one category assignment.
 */
namespace Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
public class ProductToCategoryAssignmentDTO
{
    public Guid ProductId { get; set; }
    public Guid CategoryId { get; set; }
}
