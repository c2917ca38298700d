/*
 * Registers the plugin with nopCommerce as an admin widget and manages its lifecycle. Install
 * saves default settings, then adds localization resources, then calls the base install. Update
 * re-runs only the localization step. The widget methods place one view component in the admin
 * product-details button zone.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.ViewComponents;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.PluginStartup;

public class AIDescriptionGeneratorPlugin : BasePlugin, IWidgetPlugin
{
    public bool HideInWidgetList => false;

    private readonly IWebHelper _webHelper;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly ILanguageService _languageService;


    public AIDescriptionGeneratorPlugin(
        IWebHelper webHelper,
        ILocalizationService localizationService,
        ISettingService settingService,
        ILanguageService languageService)
    {
        _webHelper = webHelper;
        _localizationService = localizationService;
        _settingService = settingService;
        _languageService = languageService;
    }

    public override async Task InstallAsync()
    {
        // Only PromptTemplate is set, so the other settings are saved with the language defaults:
        // null strings and EnableAdminButton false. The template holds {ProductName}, {Category},
        // {Attributes} and {Tags} placeholders.
        var defaultPromptTemplate =
@"Vytvoř marketingový popis produktu určený pro e-shop. Zahrň výhody, klíčové vlastnosti a přínos pro zákazníka. Název produktu: {ProductName} Kategorie: {Category} Parametry: {Attributes} Klíčová slova: {Tags} Popis napiš v češtině, ve formátu HTML, v délce cca 3 odstavce. Použij jazyk přátelský pro zákazníka.";

        // Nastavení pluginu
        AIDescriptionGeneratorSettings settings = new AIDescriptionGeneratorSettings
        {
            PromptTemplate = defaultPromptTemplate
        };
        await _settingService.SaveSettingAsync(settings);

        await LocalizationHelper.AddOrUpdateLocalizationAsync<AIDescriptionGeneratorPlugin>(_localizationService, _languageService);
        await base.InstallAsync();
    }

    public override async Task UpdateAsync(string currentVersion, string targetVersion)
    {
        // Each update runs the same localization helper as install; settings are not touched here.
        await LocalizationHelper.AddOrUpdateLocalizationAsync<AIDescriptionGeneratorPlugin>(_localizationService, _languageService);
        await base.UpdateAsync(currentVersion, targetVersion);
    }

    public override async Task UninstallAsync()
    {
        // Only the base uninstall runs; this method deletes no saved settings or localization
        // resources itself.
        await base.UninstallAsync();
    }


    public override string GetConfigurationPageUrl()
    {
        // The result is the store location followed by the route of the controller's GET Configure
        // action.
        return _webHelper.GetStoreLocation() + $"Admin/AIDescriptionGenerator/Configure";
    }

    public Task<IList<string>> GetWidgetZonesAsync()
    {
        // The list has a single zone, so the widget appears only beside the admin product-details
        // buttons.
        return Task.FromResult<IList<string>>(new List<string> { AdminWidgetZones.ProductDetailsButtons });
    }

    public Type GetWidgetViewComponent(string widgetZone)
    {
        // The widgetZone argument is ignored; every zone gets the same button component.
        return typeof(DescriptionGeneratorButtonViewComponent);
    }
}
