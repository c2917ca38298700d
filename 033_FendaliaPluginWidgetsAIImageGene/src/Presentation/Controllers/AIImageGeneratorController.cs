/*
 * Admin-only MVC controller for configuring the image generator and giving catalog categories
 * generated pictures. Configure GET loads the settings for the active store scope into a form
 * model; the POST writes them back per store and re-renders through the GET. Each generation
 * action fills the {Category}, {Description} and {Keywords} placeholders of a prompt from the
 * category, asks ApiCallerService for a base64 image, decodes it, inserts it as a PNG picture and
 * points the category's PictureId at it. One category is done in two calls (generate and return
 * the base64, then confirm and store); bulk work is either the first three categories by Id in one
 * call or one category per call by index.
 */
using Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.Models;
using Fendalia.Plugin.Widgets.AIImageGenerator.Services.Implementations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;


namespace Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.Controllers
{
    /// <summary>
    /// AutoValidateAntiforgeryToken checks the token only on unsafe methods such as POST, so the
    /// GET actions here run without one.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class AIImageGeneratorController : BasePluginController
    {
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IProductService _productService;
        private readonly ICategoryService _categoryService;
        private readonly IPictureService _pictureService;
        /// <summary>
        /// Typed client registered through AddHttpClient, so each instance comes with a
        /// factory-made HttpClient.
        /// </summary>
        private readonly ApiCallerService _apiCallerService;

        public AIImageGeneratorController(
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IStoreContext storeContext,
            IProductService productService,
            ICategoryService categoryService,
            IPictureService pictureService,
            ApiCallerService apiCallerService)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _settingService = settingService;
            _storeContext = storeContext;
            _productService = productService;
            _categoryService = categoryService;
            _pictureService = pictureService;
            _apiCallerService = apiCallerService;
        }

        /// <summary>
        /// Also serves as the re-render step of the POST overload, both on invalid input and after
        /// saving.
        /// </summary>
        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // A scope of zero stands for all stores; above zero, per-store override flags are
            // filled in below.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);

            var model = new ConfigurationModel
            {
                ApiKey = settings.ApiKey,
                PromptTemplate = settings.PromptTemplate,
                EnableAdminButton = settings.EnableAdminButton,
                OpenAIModel = settings.OpenAIModel,
                ImageSize = settings.ImageSize,
                ActiveStoreScopeConfiguration = storeScope
            };

            if (storeScope > 0)
            {
                // Each flag is true only when a value stored for this specific store exists, which
                // ticks that field's override checkbox.
                model.ApiKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ApiKey, storeScope);
                model.PromptTemplate_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.PromptTemplate, storeScope);
                model.EnableAdminButton_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.EnableAdminButton, storeScope);
                model.OpenAIModel_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.OpenAIModel, storeScope);
                model.ImageSize_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ImageSize, storeScope);
            }

            // Fixed choices; the posted OpenAIModel and ImageSize are saved as given and are not
            // checked against these lists.
            model.AvailableModels = new List<SelectListItem>
        {
            new SelectListItem { Text = "DALL·E 2", Value = "dall-e-2" },
            new SelectListItem { Text = "DALL·E 3", Value = "dall-e-3" }
        };
            model.AvailableImageSizes = new List<SelectListItem>
        {
            new SelectListItem { Text = "256x256", Value = "256x256" },
            new SelectListItem { Text = "512x512", Value = "512x512" },
            new SelectListItem { Text = "1024x1024", Value = "1024x1024" }
        };

            // Builds the full view path, e.g.
            // ~/Plugins/Fendalia.Plugin.Widgets.AIImageGenerator/Presentation/Views/Configure.cshtml.
            return View("~" + Infrastructure.AIImageGenereatorDefaults.PluginPath + "Presentation/Views/Configure.cshtml", model);
        }

        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // On invalid input the form is rebuilt from the stored settings through the GET
            // action; nothing is saved.
            if (!ModelState.IsValid)
                return await Configure();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);

            // All fields are copied onto the loaded settings first, since each per-store save
            // below reads its value from this object.
            settings.ApiKey = model.ApiKey;
            settings.PromptTemplate = model.PromptTemplate;
            settings.EnableAdminButton = model.EnableAdminButton;
            settings.OpenAIModel = model.OpenAIModel;
            settings.ImageSize = model.ImageSize;

            // With a specific store chosen, an unticked override removes that store's value so the
            // all-stores value applies again; false defers cache clearing.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ApiKey, model.ApiKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PromptTemplate, model.PromptTemplate_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableAdminButton, model.EnableAdminButton_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.OpenAIModel, model.OpenAIModel_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ImageSize, model.ImageSize_OverrideForStore, storeScope, false);

            // One cache clear after all five saves, because each save skipped its own.
            await _settingService.ClearCacheAsync();
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

            return await Configure();
        }

        /// <summary>
        /// Uses the prompt passed in the request, not the saved template; null category fields
        /// become empty, so "Photo of {Category}" with Name "Shoes" becomes "Photo of Shoes".
        /// Nothing is saved here.
        /// </summary>
        public async Task<IActionResult> GenerateCategoryImageUsingOpenAI(int categoryId, string prompt)
        {
            // Guarded by the category edit permission rather than plugin management, like the
            // other generation actions.
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.CATEGORIES_CREATE_EDIT_DELETE))
                return AccessDeniedView();

            var category = await _categoryService.GetCategoryByIdAsync(categoryId);
            // An unknown id gives a JSON failure instead of the NotFound used by
            // ConfirmCategoryImage.
            if (category == null)
                return Json(new { success = false });

            // Použij prompt z URL
            string imagePrompt = prompt
                .Replace("{Category}", category.Name ?? "")
                .Replace("{Description}", category.Description ?? "")
                .Replace("{Keywords}", category.MetaKeywords ?? "");

            // Vygeneruj obrázek jako base64
            var imageBase64 = await _apiCallerService.GenerateImageForCategoryAsync(imagePrompt);

            // Vrať base64 do admin modalu
            return Json(new { success = true, imageBase64 = imageBase64 });
        }

        /// <summary>
        /// Second step of the single-category flow: stores the base64 image the caller got from
        /// GenerateCategoryImageUsingOpenAI.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ConfirmCategoryImage(int categoryId, string imageBase64)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.CATEGORIES_CREATE_EDIT_DELETE))
                return AccessDeniedView();

            var category = await _categoryService.GetCategoryByIdAsync(categoryId);
            if (category == null)
                return NotFound();

            // Decoding comes before the old picture is deleted, so malformed base64 throws a
            // FormatException and leaves the category unchanged.
            var imageBytes = Convert.FromBase64String(imageBase64);

            // Smaž starý obrázek (bezpečně)
            if (category.PictureId > 0)
            {
                // PictureId zero means no picture; a stale id whose picture is gone is skipped.
                var picture = await _pictureService.GetPictureByIdAsync(category.PictureId);
                if (picture != null)
                    await _pictureService.DeletePictureAsync(picture);
            }

            // Ulož nový obrázek s bezpečným názvem ze jména kategorie
            var safeFileName = SanitizeFileName(category.Name ?? "category");

            // The bytes are always stored as image/png, with the sanitized category name as SEO
            // file name.
            var newPicture = await _pictureService.InsertPictureAsync(imageBytes, "image/png", safeFileName);
            // The returned URL is discarded; only the call's side effect is wanted.
            await _pictureService.GetPictureUrlAsync(newPicture, 100); // Zaregistruj v cache

            // Nastav novou picture u kategorie
            category.PictureId = newPicture.Id;
            // Persists the new PictureId; until then the category still references the deleted
            // picture id.
            await _categoryService.UpdateCategoryAsync(category);

            return Json(new { success = true });
        }

        /// <summary>
        /// Unlike ConfirmCategoryImage, this bulk path and the index path leave the previous
        /// picture in place and only repoint PictureId.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> GenerateImagesForAllCategories()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.CATEGORIES_CREATE_EDIT_DELETE))
                return AccessDeniedView();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);
            // A missing template becomes empty so the Replace calls cannot throw; an empty prompt
            // is still sent.
            var prompt = settings.PromptTemplate ?? string.Empty;

            // Pouze první 3 kategorie (podle Id)
            var allCategories = (await _categoryService.GetAllCategoriesAsync())
                .OrderBy(c => c.Id)
                .Take(3) // <-- první 3 kategorie!
                .ToList();

            // Ids of categories that ended with no image; the response says success true
            // regardless, so callers must read errors. E.g. ids 1, 2, 5 with the API failing on 2
            // give errors [2].
            var errors = new List<int>();
            foreach (var category in allCategories)
            {
                // Each category has its own try, so an API or decode failure only marks that id
                // and the loop goes on.
                try
                {
                    // Připrav prompt (včetně automatického doplnění)
                    string imagePrompt = prompt
                        .Replace("{Category}", category.Name ?? "")
                        .Replace("{Description}", category.Description ?? "")
                        .Replace("{Keywords}", category.MetaKeywords ?? "");

                    // Vygeneruj obrázek přes API
                    var imageBase64 = await _apiCallerService.GenerateImageForCategoryAsync(imagePrompt);
                    // A null or empty reply counts as a failure rather than being decoded.
                    if (!string.IsNullOrEmpty(imageBase64))
                    {
                        // Získání a uložení obrázku jako PictureId
                        var imageBytes = Convert.FromBase64String(imageBase64);
                        var safeFileName = SanitizeFileName(category.Name ?? "category");

                        var newPicture = await _pictureService.InsertPictureAsync(imageBytes, "image/png", safeFileName);

                        // Nastav novou PictureId v kategorii
                        category.PictureId = newPicture.Id;
                        await _categoryService.UpdateCategoryAsync(category);
                    }
                    else
                    {
                        errors.Add(category.Id);
                    }
                }
                catch
                {
                    errors.Add(category.Id);
                }
            }

            // Pro AJAX:
            return Json(new { success = true, errors = errors });
        }

        /// <summary>
        /// Handles one category per request so a client can loop index 0..count-1 and report
        /// progress; with ids [3, 7, 9], index 1 picks category 7.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> GenerateImageForCategoryByIndex(int index)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.CATEGORIES_CREATE_EDIT_DELETE))
                return AccessDeniedView();

            // The whole list is reloaded and ordered by Id on every call, keeping an index
            // pointing at the same category while none are added or removed.
            var allCategories = (await _categoryService.GetAllCategoriesAsync())
                .OrderBy(c => c.Id)
                .ToList();
            if (index < 0 || index >= allCategories.Count)
                return Json(new { success = false, error = "Neplatný index" });

            var category = allCategories[index];
            // Any failure from the settings, API, decoding or saving comes back as a JSON error
            // with the exception message.
            try
            {
                // Načtení promptu
                var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
                var settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);
                string prompt = (settings.PromptTemplate ?? "")
                    .Replace("{Category}", category.Name ?? "")
                    .Replace("{Description}", category.Description ?? "")
                    .Replace("{Keywords}", category.MetaKeywords ?? "");

                var imageBase64 = await _apiCallerService.GenerateImageForCategoryAsync(prompt);

                if (string.IsNullOrEmpty(imageBase64))
                    return Json(new { success = false, error = "Prázdný výstup z OpenAI" });

                // uložení do picture
                var imageBytes = Convert.FromBase64String(imageBase64);
                var safeFileName = SanitizeFileName(category.Name ?? "category");
                var newPicture = await _pictureService.InsertPictureAsync(imageBytes, "image/png", safeFileName);

                category.PictureId = newPicture.Id;
                await _categoryService.UpdateCategoryAsync(category);
                return Json(new { success = true });
            }
            catch (Exception ex)
            {
                return Json(new { success = false, error = ex.Message });
            }
        }


        /// <summary>
        /// Reports at most 5 because of Take(5): with 12 categories the count is 5. Only the admin
        /// check applies; no permission is tested.
        /// </summary>
        [HttpGet]
        [AuthorizeAdmin]
        public async Task<IActionResult> GetAllCategoryCount()
        {
            // Pro debug: uvidíš přesný limit 5!
            var categories = (await _categoryService.GetAllCategoriesAsync()).Take(5);
            var count = categories.Count();

            return Json(new { success = true, count });
        }

        /// <summary>
        /// Replaces each run of path-unsafe characters or whitespace with one underscore, so "Men's
        /// / Shoes" becomes "Men's_Shoes"; null becomes "category".
        /// </summary>
        private static string SanitizeFileName(string input)
        {
            // Nepovolené znaky a mezery nahradí podtržítkem
            return System.Text.RegularExpressions.Regex.Replace(input ?? "category", @"[\/\\:\*\?""<>\|\s]+", "_");
        }

    }
}
