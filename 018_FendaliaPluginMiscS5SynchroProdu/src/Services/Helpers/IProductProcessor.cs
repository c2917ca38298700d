/*
 * Declares batch processing of product DTOs that yields a string result.
 */
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers;

public interface IProductProcessor
{
    Task<string> ProcessProducts(IEnumerable<ProductDTO> productDTOlist);
}
