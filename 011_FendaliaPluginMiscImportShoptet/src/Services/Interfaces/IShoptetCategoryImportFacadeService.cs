/*
 * Imports categories from an uploaded file, returning inserted and updated counts.
 */
using Microsoft.AspNetCore.Http;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

public interface IShoptetCategoryImportFacadeService
{
    Task<(int inserted, int updated)> ImportAsync(IFormFile file);
}
