/*
 * The controller uses this contract for the configuration page: prepare a model to display, then
 * save a submitted one.
 */
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Models;
using System.Threading.Tasks;
namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Interfaces;

public interface IAIDescriptionGeneratorAdminService
{
    Task<ConfigurationModel> PrepareConfigurationModelAsync();

    Task SaveConfigurationAsync(ConfigurationModel model);

}
