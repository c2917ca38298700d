/*
 * Opens the uploaded form file as a stream, hands it to the category import service, and returns
 * that service's inserted and updated counts unchanged.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Microsoft.AspNetCore.Http;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Implementations;
public class ShoptetCategoryImportFacadeService(IShoptetCategoryImportService categoryService) : IShoptetCategoryImportFacadeService
    {
    public async Task<(int inserted, int updated)> ImportAsync(IFormFile file)
    {
        var stream = file.OpenReadStream();
        try
        {
            return await categoryService.ImportCategoriesAsync(stream);
        }
        finally
        {
            // Runs in finally, so the upload stream is released even when the import throws.
            stream?.Dispose();
        }
    }
}
