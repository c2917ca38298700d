/*
 * Adds Packeta front-end scripts while pages render. On the checkout shipping-method step it
 * writes the API key, widget mode and icon URL into window globals. It then adds the plugin's
 * checkout script and the Packeta widget URL to the footer. On the admin add-shipment page it adds
 * only the add-shipment script. Pages are matched by route name, or by request path when the route
 * name is empty or equals the generic area route.
 */
using System.Text.Json;
using Fendalia.Plugin.Shipping.Packeta.Services;
using Microsoft.AspNetCore.Http;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;
using Nop.Core;

namespace Fendalia.Plugin.Shipping.Packeta.Consumers;

public class PacketaPageRenderingConsumer : IConsumer<PageRenderingEvent>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IPacketaShippingOptionService _packetaShippingOptionService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;

    /// <summary>
    /// Compared against the route name after it has been lower-cased.
    /// </summary>
    private readonly string _defaultAreaRouteName = "arearoute";

    public PacketaPageRenderingConsumer(
        IHttpContextAccessor httpContextAccessor,
        IPacketaShippingOptionService packetaShippingOptionService,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _httpContextAccessor = httpContextAccessor;
        _packetaShippingOptionService = packetaShippingOptionService;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    public async Task HandleEventAsync(PageRenderingEvent eventMessage)
    {
        if(eventMessage?.Helper == null) {return;}
        var routeName = eventMessage.Helper.GetRouteName(false)?.ToLowerInvariant();
        var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();

        // Because && binds tighter than ||, the path test applies only to the empty or area-route
        // case; the two named checkout routes match on their own.
        if(routeName == "checkoutshippingmethod" 
        || routeName == "checkoutonepage" 
        || (string.IsNullOrEmpty(routeName) 
        || string.Equals(routeName, _defaultAreaRouteName)) 
        && (
            path?.Contains("/checkout/shippingmethod") == true 
            || path?.Contains("/onepagecheckout/shippingmethod") == true)
        )
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);
            // Serialising to JSON gives quoted, escaped JavaScript string literals; a null key
            // becomes an empty string literal.
            var apiKeyJson = JsonSerializer.Serialize(settings.ApiKey ?? "");
            // The enum is written as its number, for example TextWithIcon becomes 1, formatted
            // with invariant culture.
            var widgetModeJson = ((int)settings.CheckoutWidget).ToString(System.Globalization.CultureInfo.InvariantCulture);
            var packetIconUrlJson = JsonSerializer.Serialize($"{PacketaDefaults.PluginPath}/Resources/packetaThumb.png");

            var scriptInline = $@"
        <script>
          window.packetaApiKey = {apiKeyJson};
          window.packetaCheckoutWidgetMode = {widgetModeJson};
          window.packetaIconUrl = {packetIconUrlJson};
        </script>";

            eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, scriptInline);
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, $"{PacketaDefaults.PluginPath}/Script/packeta-shipping.js");
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, PacketaDefaults.PacketaWidgetUrl);
        }else if(routeName == "adminorderaddshipment" 
            || (string.IsNullOrEmpty(routeName)
            ||string.Equals(routeName, _defaultAreaRouteName)) 
            && path?.Contains("/admin/order/addshipment") == true
        )
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, $"{PacketaDefaults.PluginPath}/Script/packeta-addshipment.js");
        }
    }
}
