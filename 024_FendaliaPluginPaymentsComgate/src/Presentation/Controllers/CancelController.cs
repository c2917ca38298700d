/*
 * Renders the plugin's public order-cancelled page from its full view path under PluginPath,
 * reading no order data.
 */
using Fendalia.Plugin.Payments.Comgate.Infrastructure;
using Microsoft.AspNetCore.Mvc;
namespace Fendalia.Plugin.Payments.Comgate.Presentation.Controllers;

public class CancelController : Controller
{
    public virtual async Task<IActionResult> CancelPayment()
    {
        return View("~" + ComgateDefaults.PluginPath + "Presentation/Views/Public/OrderCancelled.cshtml");
    }
}
