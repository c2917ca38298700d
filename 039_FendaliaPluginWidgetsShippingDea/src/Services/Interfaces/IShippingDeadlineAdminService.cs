/*
 * Contract the configuration controller uses to build the page model and to save a posted one.
 */
using Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;

public interface IShippingDeadlineAdminService
{
    Task<ConfigurationModel> PrepareConfigurationModelAsync();
    Task SaveSettingsAsync(ConfigurationModel model);
}
