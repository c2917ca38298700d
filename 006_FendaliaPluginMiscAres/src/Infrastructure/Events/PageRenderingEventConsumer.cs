/*
 * Injects the plugin's storefront assets on matching pages during each page render. It runs only
 * when AresSettings.Enabled is true for the current store, and it tests the request path by
 * substring for registration, account, checkout and address add or edit pages. The stylesheet goes
 * on all of those pages, ares-forms.js on registration and account pages, and ares-address.js on
 * checkout and address pages, with both scripts placed in the footer.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;

namespace Fendalia.Plugin.Misc.Ares.Infrastructure.Events;

public class PageRenderingEventConsumer : IConsumer<PageRenderingEvent>
{
    private readonly IHttpContextAccessor _http;
    private readonly ISettingService _settings;
    private readonly IStoreContext _storeContext;

    public PageRenderingEventConsumer(IHttpContextAccessor http, ISettingService settings, IStoreContext storeContext)
    {
        _http = http;
        _settings = settings;
        _storeContext = storeContext;
    }

    public async Task HandleEventAsync(PageRenderingEvent eventMessage)
    {
        if (eventMessage?.Helper == null) return;

        // Settings are loaded by the current store id, so a store-level override of Enabled
        // applies here.
        var settings = await _settings.LoadSettingAsync<Settings.AresSettings>((await _storeContext.GetCurrentStoreAsync()).Id);
        if (settings == null || !settings.Enabled) return;

        // Lowercasing makes every check case-insensitive; with no HttpContext the empty path
        // matches nothing and the handler returns at the next test.
        var path = _http.HttpContext?.Request?.Path.Value?.ToLowerInvariant() ?? string.Empty;

        var isReg = path.Contains("/register") || path.Contains("/customer/register");
        var isAcc = path.Contains("/customer/info");                // účet

        // checkout: některé šablony (jako one-page checkout) isCheckout flag nenabízí, řešme cestou:
        var isCo = path.Contains("/onepagecheckout") || path.Contains("/checkout");

        // kdyby někde v rámci jiného UI šablony seděly jinak:
        var isAddrAdd = path.Contains("/customer/addressadd");      // přidání adresy
        var isAddrEdit = path.Contains("/customer/addressedit");    // úprava adresy

        if (!(isReg | isAcc | isCo | isAddrAdd | isAddrEdit)) return;

        // CSS vkládáme na všech relevantních stránkách, JS jen tam, kde je pertinentní
        eventMessage.Helper.AddCssFileParts($"{AresDefaults.PluginPath}/Presentation/Styles/ares-lookup.css");

        // The two groups are independent, so a path containing both /register and /checkout would
        // get both scripts.
        if (isReg || isAcc)
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer,
                $"{AresDefaults.PluginPath}/Presentation/Scripts/ares-forms.js");
        }

        if (isCo || isAddrAdd || isAddrEdit)
        {
            eventMessage.Helper.AppendScriptParts(ResourceLocation.Footer,
                $"{AresDefaults.PluginPath}/Presentation/Scripts/ares-address.js");
        }

    }
}
