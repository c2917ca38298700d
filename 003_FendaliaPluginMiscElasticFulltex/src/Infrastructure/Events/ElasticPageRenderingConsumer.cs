/*
 * Injects the plugin's front-end assets into public pages. On each page render it skips admin
 * paths and stores whose settings have search turned off. On the home, search and catalog pages it
 * then appends an inline script that publishes three settings flags as a global JavaScript object,
 * followed by the marker script and the highlight stylesheet. Settings are loaded for the current
 * store, so each store decides on its own.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Microsoft.AspNetCore.Http;
using Nop;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;
using System.Threading.Tasks;
using System.Web;


namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Events
{
    public class ElasticPageRenderingConsumer : IConsumer<PageRenderingEvent>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        public ElasticPageRenderingConsumer(
            IHttpContextAccessor httpContextAccessor,
            ISettingService settingService,
             IStoreContext storeContext,
             ILocalizationService localizationService)
        {
            _httpContextAccessor = httpContextAccessor;
            _settingService = settingService;
            _storeContext = storeContext;
            _localizationService = localizationService;
        }

        public async Task HandleEventAsync(PageRenderingEvent eventMessage)
        {
            // Without an HTML helper there is nowhere to register assets, so the event is ignored.
            if (eventMessage?.Helper == null)
                return;

            // Lowercasing makes the later path checks case-insensitive; Request.Path excludes the
            // query string, so "/Search?q=x" becomes "/search".
            var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();
            if (string.IsNullOrEmpty(path))
                return;

            // ⛔ Ignoruj administraci
            if (path.Contains("/admin"))
                return;

            // ✅ Načti pouze frontendové stránky, kde může existovat "Tento produkt jste si již koupil"
            var currentStore = await _storeContext.GetCurrentStoreAsync();
            // A store-scoped load lets a store override the default settings.
            var settings = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(currentStore.Id);

            if (!settings.SearchActive)
                return;

            // ✅ Pokud je stránka úvodní, vyhledávání nebo katalog — vlož JS
            if (path == "/" || path.Contains("/search") || path.Contains("/catalog"))
            {
                // The branch matches the root exactly but uses Contains for the others, so any
                // path holding "/search" or "/catalog" anywhere qualifies.
                var favTitle = await _localizationService.GetResourceAsync("Plugins.Fendalia.ElasticFulltextSearch.FavoriteLabel");
                // A missing or blank resource falls back to a built-in label.
                string favoriteText = string.IsNullOrWhiteSpace(favTitle) ? "Nejlépe hodnocený produkt" : favTitle;

                // bool.ToString() gives "True" or "False", and lowercasing turns that into a valid
                // JavaScript literal, e.g. HighlightSearchTerm true renders highlightSearchTerm:
                // true.
                var inlineScript = $@"
        <script>
         window.ElasticFulltextSearchSettings = {{
            searchActive: {settings.SearchActive.ToString().ToLowerInvariant()},
            recommendationActive: {settings.RecommendationActive.ToString().ToLowerInvariant()},
            highlightSearchTerm: {settings.HighlightSearchTerm.ToString().ToLowerInvariant()}
         }};
          console.log('Elastic settings loaded ✅');
        </script>";

                eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, inlineScript);
                // Script and stylesheet URLs are built from PluginPath, so they must match the
                // plugin's deployed folder layout.
                eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer, $"{ElasticFulltextSearchDefaults.PluginPath}/Presentation/Scripts/ElasticSearch-marker.js");
                eventMessage.Helper.AppendCssFileParts($"{ElasticFulltextSearchDefaults.PluginPath}/Presentation/Style/elastic-highlight.css");
            }
        }
    }
}
