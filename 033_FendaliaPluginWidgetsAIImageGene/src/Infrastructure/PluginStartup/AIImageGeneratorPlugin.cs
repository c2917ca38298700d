using Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.ViewComponents;
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Framework.Infrastructure;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Infrastructure.PluginStartup
{
    public class AIImageGeneratorPlugin(
        IWebHelper webHelper,
        ILocalizationService localizationService,
        ISettingService settingService,
        ILanguageService languageService) : BasePlugin, IWidgetPlugin
    {
        #region Fields

        private readonly IWebHelper _webHelper = webHelper;
        private readonly ILocalizationService _localizationService = localizationService;
        private readonly ISettingService _settingService = settingService;
        private readonly ILanguageService _languageService = languageService;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
        /// </summary>
        public bool HideInWidgetList => false;

        #endregion

        #region Methods

        /// <summary>
        /// The saved settings carry only the default prompt. Key, model and size keep their type
        /// defaults until staff fill them in on the configuration page.
        /// </summary>
        public override async Task InstallAsync()
        {
            var settings = new AIImageGeneratorSettings
            {
                PromptTemplate = "Generuj vysoce kvalitní, realistický obrázek pro kategorii {Category} pro e-commerce obchod. Kategorii lze popsat následovně: {Description}. Klíčová slova související s kategorií jsou {Keywords}."
            };
            await _settingService.SaveSettingAsync(settings);

            // Localization resources are written both on install and on update, so new resource
            // strings reach sites that upgrade.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<AIImageGeneratorPlugin>(_localizationService, _languageService);

            await base.InstallAsync();
        }

        public override async Task UpdateAsync(string currentVersion, string targetVersion)
        {
            await LocalizationHelper.AddOrUpdateLocalizationAsync<AIImageGeneratorPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);

        }

        public override async Task UninstallAsync()
        {
            await base.UninstallAsync();
        }

        /// <summary>
        /// The route must match the controller name and the Configure action, both within the admin
        /// area.
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return _webHelper.GetStoreLocation() + "Admin/AIImageGenerator/Configure";
        }


        /// <summary>
        /// Gets widget zones where this plugin should be rendered
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous operation
        /// The task result contains the list of widget zones
        /// </returns>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            // The single-category button goes on the category details page and the bulk button on
            // the category list.
            return Task.FromResult<IList<string>>(new List<string>
            {
                AdminWidgetZones.CategoryDetailsButtons,
                AdminWidgetZones.CategoryListButtons
            });
        }

        /// <summary>
        /// Gets a type of a view component for displaying plugin in the admin area
        /// </summary>
        /// <param name="widgetZone">Name of the widget zone</param>
        /// <returns>View component type</returns>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.CategoryDetailsButtons)
                return typeof(ImageGeneratorButtonViewComponent);

            if (widgetZone == AdminWidgetZones.CategoryListButtons)
                return typeof(ImageGeneratorBulkButtonViewComponent);

            // Other zones get no component.
            return null;
        }
        #endregion
    }
}
