/*
 * Admin widget that renders the bulk image-generation button, but only when the admin button
 * setting is on for the active store scope.
 */
using Nop.Services.Configuration;
using Nop.Core;
using Nop.Web.Framework.Components;
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.ViewComponents
{
    public class ImageGeneratorBulkButtonViewComponent : NopViewComponent
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public ImageGeneratorBulkButtonViewComponent(ISettingService settingService, IStoreContext storeContext)
        {
            _settingService = settingService;
            _storeContext = storeContext;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // Settings are loaded for the scope being administered, so a per-store override of
            // `EnableAdminButton` takes effect here.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);

            // Returning empty content makes the widget zone render nothing instead of failing.
            if (!settings.EnableAdminButton)     
                return Content("");

            return View("~/Plugins/Fendalia.Plugin.Widgets.AIImageGenerator/Presentation/Views/ImageGeneratorBulkButton.cshtml");
        }
    }
}
