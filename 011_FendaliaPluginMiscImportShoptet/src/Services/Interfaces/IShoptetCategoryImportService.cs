/*
 * Imports categories from an XML stream, returning inserted and updated counts.
 */
namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

public interface IShoptetCategoryImportService
{
    Task<(int inserted, int updated)> ImportCategoriesAsync(Stream xmlStream);
}
