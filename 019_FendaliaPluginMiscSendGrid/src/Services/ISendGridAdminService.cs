/*
 * Contract the admin controller uses to load and save the configuration form.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.SendGrid.Models;

namespace Fendalia.Plugin.Misc.SendGrid.Services;

public interface ISendGridAdminService
{
    Task<ConfigurationModel> PrepareModelAsync();
    Task SaveAsync(ConfigurationModel model);
}
