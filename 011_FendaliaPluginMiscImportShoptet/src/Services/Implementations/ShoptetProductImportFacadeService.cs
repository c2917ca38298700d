/*
 * Opens the uploaded form file as a stream, hands it to the product import service, and returns
 * that service's inserted and updated counts unchanged.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Microsoft.AspNetCore.Http;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations;
public class ShoptetProductImportFacadeService(IShoptetProductImportService productService) : IShoptetProductImportFacadeService
    {
    public async Task<(int inserted, int updated)> ImportAsync(IFormFile file)
    {
        var stream = file.OpenReadStream();
        try
        {
            return await productService.ImportProductsAsync(stream);
        }
        finally
        {
            // Runs in finally, so the upload stream is released even when the import throws.
            stream?.Dispose();
        }
    }
}
