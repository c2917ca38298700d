/*
 * Renders the plugin's public order-pending page from its full view path under PluginPath; the
 * action takes no input.
 */
using Fendalia.Plugin.Payments.Comgate.Infrastructure;
using Microsoft.AspNetCore.Mvc;
namespace Fendalia.Plugin.Payments.Comgate.Presentation.Controllers.Public;

public class PendingController : Controller
{
    public virtual async Task<IActionResult> getPendingView()
    {
        return View("~" + ComgateDefaults.PluginPath + "Presentation/Views/Public/OrderPending.cshtml");
    }
}
