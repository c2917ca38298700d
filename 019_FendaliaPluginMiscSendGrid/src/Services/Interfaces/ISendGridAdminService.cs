/*
 * Declares the two operations the admin controller depends on: building the configuration model
 * and saving it back to settings.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Presentation.Models;

namespace Fendalia.Plugin.Misc.SendGrid.Services.Interfaces;

public interface ISendGridAdminService
{
    Task<ConfigurationModel> PrepareModelAsync();
    Task SaveAsync(ConfigurationModel model);
}
