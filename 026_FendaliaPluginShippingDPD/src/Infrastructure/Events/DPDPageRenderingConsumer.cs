/*
 * Adds DPD scripts to pages as they render. The admin add-shipment page gets one script. The
 * checkout shipping-method step gets the shipping script plus two inline globals holding the
 * widget mode and the icon URL. A page is recognized by its route name or, when that name is empty
 * or the generic area route, by a substring of the lower-cased request path.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Events;

/// <summary>
/// Represents event consumer for rendering a map of pickup points on the checkout page.
/// </summary>
public class DPDPageRenderingConsumer : IConsumer<PageRenderingEvent>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    /// <summary>
    /// When the route name equals this generic name, it cannot identify the page, so the request
    /// path is checked instead.
    /// </summary>
    private readonly string _defaultAreaRouteName = "arearoute";
    
    public DPDPageRenderingConsumer(
        IHttpContextAccessor httpContextAccessor, 
        ISettingService settingService, 
        IStoreContext storeContext)
    {
        _httpContextAccessor = httpContextAccessor;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task HandleEventAsync(PageRenderingEvent eventMessage)
    {
        if (eventMessage?.Helper == null)
            return;
        
        // Both values are lower-cased so that the comparisons below ignore case.
        var routeName = eventMessage.Helper.GetRouteName(false)?.ToLowerInvariant();
        var requestPath = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();
        
        // The path test uses Contains, so a path such as /Admin/Order/AddShipment/5 also matches
        // after lower-casing.
        if (routeName == "adminorderaddshipment" || 
            ((string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName)) && 
             requestPath?.Contains("/admin/order/addshipment") == true))
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer,
                $"{DPDDefaults.PluginPath}/Presentation/Scripts/dpd-addshipment.js");
            // Returning here keeps the checkout scripts off the admin page.
            return;
        }
        
        if (routeName == "checkoutshippingmethod" || routeName == "checkoutonepage" ||
            ((string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName)) &&
             (requestPath?.Contains("/checkout/shippingmethod") == true ||
              requestPath?.Contains("/onepagecheckout/shippingmethod") == true)))
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<DPDSettings>(store.Id);
            // The widget enum is written as its integer, so a value of 2 becomes the JavaScript
            // number 2; invariant culture keeps the digits plain.
            var checkoutWidgetMode = ((int)settings.CheckoutWidget).ToString(CultureInfo.InvariantCulture);
            // Serializing turns the URL into a quoted, escaped JavaScript string literal.
            var dpdIconUrl = JsonSerializer.Serialize($"{DPDDefaults.PluginPath}/Resources/dpdThumb.png");
            
            var scriptInlineHtml = $@"
        <script>
          window.dpdCheckoutWidgetMode = {checkoutWidgetMode};
          window.dpdIconUrl = {dpdIconUrl};
        </script>";
            
            // The inline globals are appended before the shipping script file.
            eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, scriptInlineHtml);
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer,
                $"{DPDDefaults.PluginPath}/Presentation/Scripts/dpd-shipping.js");
        }
    }
}
