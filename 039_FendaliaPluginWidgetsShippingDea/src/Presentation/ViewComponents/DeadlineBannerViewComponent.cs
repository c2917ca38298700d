/*
 * Renders the shipping deadline banner in a widget zone. When the zone passes product details,
 * their Id lets the service choose a warehouse cutoff; otherwise the default cutoff applies.
 */
using Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.ViewComponents;

public class DeadlineBannerViewComponent : NopViewComponent
{
    private readonly IShippingDeadlineService _shippingDeadlineService;

    public DeadlineBannerViewComponent(IShippingDeadlineService shippingDeadlineService)
    {
        _shippingDeadlineService = shippingDeadlineService;
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        int? productId = null;
        if (additionalData is ProductDetailsModel productDetails)
            productId = productDetails.Id;

        var model = await _shippingDeadlineService.PrepareDeadlineBannerModelAsync(productId);

        // The leading "~" makes the view path app-root relative, built from the plugin path
        // constant.
        return View("~" + ShippingDeadlineDefaults.PluginPath + "/Presentation/Views/DeadlineBanner.cshtml", model);
    }
}
