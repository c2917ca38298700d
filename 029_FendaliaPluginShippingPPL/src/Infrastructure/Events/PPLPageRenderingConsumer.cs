using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;
using System.Text.Json;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Events
{
    /// <summary>
    /// Represents an event consumer for handling page rendering events.
    /// </summary>
    /// <remarks>This consumer listens for <see cref="PageRenderingEvent"/> notifications and injects custom
    /// scripts and stylesheets into relevant pages, such as the admin order creation page and the checkout shipping
    /// method selection page. It is typically used to extend or customize the behavior and appearance of these pages
    /// within the application.</remarks>
    public class PPLPageRenderingConsumer : IConsumer<PageRenderingEvent>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        /// <summary>
        /// On a generic area route, the route name alone cannot identify the page, so the request
        /// path is checked as well.
        /// </summary>
        private readonly string _defaultAreaRouteName = "arearoute";

        /// <summary>
        /// Initializes a new instance of the <see cref="PPLPageRenderingConsumer"/> class.
        /// </summary>
        public PPLPageRenderingConsumer(IHttpContextAccessor httpContextAccessor, ISettingService settingService, IStoreContext storeContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// Handles the page rendering event by injecting custom scripts into specific pages.
        /// </summary>
        /// <param name="eventMessage">The event message containing page rendering details.</param>
        public async Task HandleEventAsync(PageRenderingEvent eventMessage)
        {
            if (eventMessage?.Helper == null)
                return;

            // Route name and path are lowercased so the checks below match regardless of case.
            var routeName = eventMessage.Helper.GetRouteName()?.ToLowerInvariant();
            var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();

            // admin: Order -> Add shipment (uz bylo)
            if (routeName == "adminorderaddshipment" ||
                ((string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName)) &&
                 path?.Contains("/admin/order/addshipment") == true))
            {
                // Admin add-shipment page: only the admin script is added; the checkout branch
                // below does not run here.
                eventMessage.Helper.AppendScriptParts(
                    ResourceLocation.Footer,
                    PPLDefaults.PluginPath + "/Presentation/Scripts/ppl-addshipment.js"
                );
            }
            // client: Checkout stránka s karetním widgetem (one/page checkout nebo klasický checkout, který používá shipping method page)
            else if (routeName == "checkoutshippingmethod" ||
                routeName == "checkoutonepage" ||
                ((string.IsNullOrEmpty(routeName) || string.Equals(routeName, _defaultAreaRouteName)) &&
                (path?.Contains("/checkout/shippingmethod") == true ||
                 path?.Contains("/onepagecheckout/shippingmethod") == true)))
            {
                // Settings are loaded per store, so the widget mode can differ between stores.
                var store = await _storeContext.GetCurrentStoreAsync();
                var pplSettings = await _settingService.LoadSettingAsync<PPLSettings>(store.Id);

                // Malý inline script, který nastaví globální proměnné dřív než se načte ppl-shipping.js
                // A tím jsou získány z konfigurace pluginu
                var widgetMode = ((int)pplSettings.CheckoutWidget).ToString(
                    System.Globalization.CultureInfo.InvariantCulture
                );
                // Serializing produces a quoted, escaped JavaScript string literal that can be
                // embedded in the inline script.
                var iconUrl = JsonSerializer.Serialize(
                    PPLDefaults.PluginPath + "/Resources/pplThumb.png"
                );

                // This inline block sets the globals in the footer and is appended before
                // ppl-shipping.js, which reads them, so it must stay first.
                var inline = $@"
        <script>
          window.pplCheckoutWidgetMode = {widgetMode};
          window.pplIconUrl = {iconUrl};
        </script>";

                eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, inline);
                // The carrier's map stylesheet is added before the plugin's own, so the plugin's
                // rules come later and can override it.
                eventMessage.Helper.AppendCssFileParts(
                    "https://www.ppl.cz/sources/map/main.css"
                );
                eventMessage.Helper.AppendCssFileParts(
                    PPLDefaults.PluginPath + "/Presentation/Styles/ppl-shipping.css"
                );

                // Náš script, který zavolá PPL API a zapíše výsledek do skrytých inputů
                eventMessage.Helper.AppendScriptParts(
                    ResourceLocation.Footer,
                    PPLDefaults.PluginPath + "/Presentation/Scripts/ppl-shipping.js"
                );
            }
        }
    }
}
