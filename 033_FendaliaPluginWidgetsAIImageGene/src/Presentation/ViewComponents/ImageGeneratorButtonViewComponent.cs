/*
 * Admin widget for a category edit page that shows an image-generation button with a ready-made
 * prompt. It loads the plugin settings for the active store scope and stops with empty output if
 * the button is disabled. It then reads the category by the id in the widget data. It fills the
 * prompt template's `{Category}`, `{Description}` and `{Keywords}` placeholders from that category
 * and passes the prompt plus category id to the button view.
 */
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Core;
using Nop.Web.Framework.Components;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Models.Catalog;
using Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.Models;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.ViewComponents
{

    public class ImageGeneratorButtonViewComponent : NopViewComponent
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ICategoryService _categoryService;

        public ImageGeneratorButtonViewComponent(
                ISettingService settingService, 
                IStoreContext storeContext, 
                ICategoryService categoryService)
            {
                _settingService = settingService;
                _storeContext = storeContext;
                _categoryService = categoryService;
            }

            /// <summary>
            /// `additionalData` is expected to be the admin `CategoryModel` of the page hosting the
            /// widget zone; only its `Id` is read.
            /// </summary>
            public async Task<IViewComponentResult> InvokeAsync(string widgetZone, CategoryModel additionalData)
            {
                int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                AIImageGeneratorSettings settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);

                if (!settings.EnableAdminButton)
                    return Content("");
                
                // The category is read from the store again by id, so the prompt uses stored
                // values rather than the form model. An unknown id yields empty output.
                var category = await _categoryService.GetCategoryByIdAsync(additionalData.Id);
                if (category == null)
                    return Content("");

                // Prepare prompt using category data
                string prompt = (settings.PromptTemplate ?? "Generate a high-quality image for category: {Category}")
                    .Replace("{Category}", category.Name ?? "")
                    .Replace("{Description}", category.Description ?? "")
                    .Replace("{Keywords}", category.MetaKeywords ?? "");

                // The prompt above fills the placeholders with null-safe fallbacks. For example,
                // template "Photo of {Category}, {Keywords}" with Name "Shoes" and null
                // MetaKeywords becomes "Photo of Shoes, ". A null template uses the built-in
                // default that mentions only `{Category}`.
                var model = new PopupInputModel
                {
                    Prompt = prompt,
                    CategoryId = additionalData.Id
                };   
            
                return View("~/Plugins/Fendalia.Plugin.Widgets.AIImageGenerator/Presentation/Views/ImageGeneratorButton.cshtml", model);
            }
    }
}
