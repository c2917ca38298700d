/*
 * Registers the attachment widget with nopCommerce and ties each of its two widget zones to a view
 * component. Install and update both refresh the plugin's localized strings before the base step,
 * while uninstall only runs the base step. The host asks GetWidgetZonesAsync for the zones, then
 * calls GetWidgetViewComponent with each zone to learn what to render there.
 */
using Fendalia.Nop.Utils;
using Nop.Core;
using Nop.Web.Framework.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Localization;
using Nop.Services.Plugins;

namespace Fendalia.Plugin.Widgets.ProductAttachments
{
	public class ProductAttachmentPlugin : BasePlugin, IWidgetPlugin
	{
		private readonly ILanguageService _languageService;
		private readonly ILocalizationService _localizationService;

		/// <summary>
		/// False keeps the widget listed in the admin widget list.
		/// </summary>
		public bool HideInWidgetList => false;

		public ProductAttachmentPlugin(
			ILanguageService languageService,
			ILocalizationService localizationService)
		{
			_languageService = languageService;
			_localizationService = localizationService;
		}

		public override async Task InstallAsync()
		{
            // Also done in UpdateAsync, so strings are added or refreshed without reinstalling.
            await LocalizationHelper.AddOrUpdateLocalizationAsync<ProductAttachmentPlugin>(_localizationService, _languageService);
            await base.InstallAsync();
		}

		public override async Task UpdateAsync(string currentVersion, string targetVersion)
		{
            await LocalizationHelper.AddOrUpdateLocalizationAsync<ProductAttachmentPlugin>(_localizationService, _languageService);
            await base.UpdateAsync(currentVersion, targetVersion);
		}

        public override async Task UninstallAsync()
        {
            await base.UninstallAsync();
        }

        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string>() { AdminWidgetZones.ProductDetailsBlock, PublicWidgetZones.ProductDetailsBottom });
        }

        public Type GetWidgetViewComponent(string widgetZone)
        {
            if (widgetZone == AdminWidgetZones.ProductDetailsBlock)
                return typeof(ProductAttachmentListViewComponent);
            else if (widgetZone == PublicWidgetZones.ProductDetailsBottom)
                return typeof(Components.ProductAttachmentPublicViewComponent);

            // Any other zone yields no component.
            return null;
        }
    }
}
