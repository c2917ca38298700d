/*
 * Prepares and saves the configuration page model for the admin controller.
 */
using Fendalia.Plugin.Misc.ImportShoptet.Presentation.Models;

namespace Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;

public interface IImportShoptetAdminService
{
    Task<ConfigurationModel> PrepareModelAsync();
    Task SaveAsync(ConfigurationModel model);
}
