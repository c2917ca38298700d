/*
 * Appends one of two Geis scripts to the page footer during rendering, choosing by route name.
 * When the route has no name or is the generic area route, it chooses by the lower-cased request
 * path instead. The admin add-shipment page gets geis-addshipment.js. The standard and one-page
 * checkout shipping method pages get geis-shipping.js. All other pages get nothing.
 */
using Microsoft.AspNetCore.Http;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;

namespace Fendalia.Plugin.Shipping.Geis.Consumers;

/// <summary>
/// Adds the Geis scripts to the admin add-shipment page (shipment data panel) and to the checkout
/// shipping method page (records the delivery choice).
/// </summary>
public class GeisPageRenderingConsumer : IConsumer<PageRenderingEvent>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Pages served through this catch-all area route have no distinctive route name, so they are
    /// recognised by path instead.
    /// </summary>
    private readonly string _defaultAreaRouteName = "arearoute";

    public GeisPageRenderingConsumer(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    public Task HandleEventAsync(PageRenderingEvent eventMessage)
    {
        // Without the HTML helper there is nothing to append scripts to.
        if (eventMessage?.Helper == null)
            return Task.CompletedTask;

        var routeName = eventMessage.Helper.GetRouteName()?.ToLowerInvariant();
        var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();
        // For example, route "arearoute" with path "/admin/order/addshipment/5" gives byPath true
        // and the Contains test matches. Route "checkoutonepage" matches by name whatever its path
        // is.
        var byPath = string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName);

        // The comparison with true turns a null result (no HTTP context or path) into false, so a
        // missing path never matches.
        if (routeName == "adminorderaddshipment" || (byPath && path?.Contains("/admin/order/addshipment") == true))
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, GeisDefaults.PluginPath + "/Scripts/geis-addshipment.js");
        }
        else if (routeName == "checkoutshippingmethod" || routeName == "checkoutonepage" ||
                 (byPath && (path?.Contains("/checkout/shippingmethod") == true || path?.Contains("/onepagecheckout/shippingmethod") == true)))
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, GeisDefaults.PluginPath + "/Scripts/geis-shipping.js");
        }

        return Task.CompletedTask;
    }
}
