/*
 * On each page render, decides whether the page is a storefront shipping-method checkout step or
 * the admin add-shipment page. It uses the route name, or the request path when the route is empty
 * or the generic area route. On the storefront step it publishes the store's API key, widget mode
 * and icon URL as window globals in an inline footer script, then adds the plugin's checkout
 * script and the widget script. On the admin page it adds only the add-shipment script, and other
 * pages get nothing.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Stores;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using System.Globalization;
using System.Text.Json;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Events;

/// <summary>
/// Consumer for the PageRenderingEvent.
/// This event is triggered on every page render in the Nop Commerce application.
/// </summary>
public class PacketaPageRenderingConsumer : IConsumer<PageRenderingEvent>
{
    #region Fields

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    /// <summary>
    /// Generic area route name; when routing yields this name, the request path is checked instead
    /// of the route.
    /// </summary>
    private readonly string _defaultAreaRouteName = "arearoute";

    #endregion
    
    #region Ctor

    /// <inheritdoc cref="PacketaPageRenderingConsumer"/>>
    public PacketaPageRenderingConsumer(
        IHttpContextAccessor httpContextAccessor,
        ISettingService settingService,
        IStoreContext storeContext)
    {
        _httpContextAccessor = httpContextAccessor;
        _settingService = settingService;
        _storeContext = storeContext;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Handles the PageRenderingEvent.
    /// </summary>
    public async Task HandleEventAsync(PageRenderingEvent eventMessage)
    {
        if (eventMessage?.Helper is null)
            return;

        // The route and the path are both lowercased so they can be compared with the lowercase
        // literals below regardless of case.
        var routeName = eventMessage.Helper.GetRouteName()?.ToLowerInvariant();
        var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();

        // Storefront: Checkout - Shipping Method OR One page checkout - Shipping Method
        var isStorefrontShipping =
            routeName == "checkoutshippingmethod" ||
            routeName == "checkoutonepage" ||
            ((string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName))
                && (path?.Contains("/checkout/shippingmethod") == true
                    || path?.Contains("/onepagecheckout/shippingmethod") == true));

        if (isStorefrontShipping)
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

            // JSON serialization turns the key into a quoted, escaped JavaScript string literal; a
            // null key becomes an empty string.
            var jsonApiKey = JsonSerializer.Serialize(settings.ApiKey ?? string.Empty);
            // Writes the enum's integer value in invariant culture, so the global becomes a plain
            // JavaScript number.
            var widgetMode = ((int)settings.CheckoutWidget).ToString(CultureInfo.InvariantCulture);
            var iconPath = JsonSerializer.Serialize(PacketaDefaults.PluginPath + "/Resources/packetaThumb.png");

            var inline = $@"
        <script>
          window.packetaApiKey = {jsonApiKey};
          window.packetaCheckoutWidgetMode = {widgetMode};
          window.packetaIconUrl = {iconPath};
        </script>";

            // The inline globals are appended to the footer before the two script files are added.
            eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, inline);
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, PacketaDefaults.PluginPath + "/Presentation/Scripts/packeta-shipping.js");
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, PacketaDefaults.PacketaWidgetUrl);
        }
        // Admin: Order - Add Shipment
        else if (routeName == "adminorderaddshipment" ||
                 ((string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName))
                     && path?.Contains("/admin/order/addshipment") == true))
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, PacketaDefaults.PluginPath + "/Presentation/Scripts/packeta-addshipment.js");
        }
    }

    #endregion
}
