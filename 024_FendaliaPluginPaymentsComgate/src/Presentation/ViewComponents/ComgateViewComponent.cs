/*
 * Renders the Comgate checkout view from a fixed app-relative path, passing no model, each time
 * the component is invoked.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Payments.Comgate.Presentation.ViewComponents;

public class ComgateViewComponent : NopViewComponent
{
    public IViewComponentResult Invoke()
    {
        return View("~/Plugins/Fendalia.Plugin.Payments.Comgate/Presentation/Views/Public/ComgateCheckoutView.cshtml");
    }
}
