/*
 * For storefront pages, adds the marker script and its inline settings to the page footer. It does
 * this only for the home page or a request path containing "/search" or "/catalog", and not for
 * paths containing "/admin". The label comes from a localization resource, with a fixed fallback
 * when that resource is blank. The inline block sets global values that the appended script file
 * can read.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Consumers;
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
        if (eventMessage?.Helper == null)
            return;

        // The path is lowercased, so the "/admin", "/search" and "/catalog" checks below ignore
        // case. With no current HTTP context the value is null and the method returns.
        var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();
        if (string.IsNullOrEmpty(path))
            return;

        // This is a substring match, so any path with "/admin" anywhere in it is skipped, not only
        // the admin root.
        if (path.Contains("/admin"))
            return;

        var store = await _storeContext.GetCurrentStoreAsync();

        // vlož jen na vybrané stránky
        if (path == "/" || path.Contains("/search") || path.Contains("/catalog"))
        {
            var favoriteLabel = await _localizationService.GetResourceAsync("Plugins.Fendalia.ElasticFulltextSearch.FavoriteLabel");
            // An empty or whitespace resource value falls back to the hard-coded label.
            if (string.IsNullOrWhiteSpace(favoriteLabel))
                favoriteLabel = "Vaše oblíbené";

            // Doubled braces become literal JavaScript braces in the interpolated string. Single
            // quotes in the label are backslash-escaped because the label sits inside a
            // single-quoted JS string. For example, "Tom's" becomes Tom\'s.
            var inlineConfig = $@"
<script>
  window.ElasticSearchMarkerEnabled = true;
  window.ElasticSearchLocalization = {{
    favoriteLabel: '{favoriteLabel.Replace("'", "\\'")}'
  }};
  console.log('Elastic marker inline config loaded ✅');
</script>";

            eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, inlineConfig);
            eventMessage.Helper.AppendScriptParts(
                ResourceLocation.Footer,
                "/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch/Script/ElasticSearch-marker.js"
            );
        }
    }
}
