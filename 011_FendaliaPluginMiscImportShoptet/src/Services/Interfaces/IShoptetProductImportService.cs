/*
 * Imports products from an XML stream, returning inserted and updated counts.
 */
namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

public interface IShoptetProductImportService
{
    Task<(int inserted, int updated)> ImportProductsAsync(Stream xmlStream);
}
