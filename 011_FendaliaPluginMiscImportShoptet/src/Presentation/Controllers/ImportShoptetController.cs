/*
 * Serves the admin configuration page and accepts uploaded files for import. The GET action builds
 * the model through the admin service and renders a view by absolute path, and the POST action
 * saves the model and renders the page again. The two import actions check the manage-plugins
 * permission and reject a missing or empty upload. They pass the file to the product or category
 * facade and turn the returned inserted and updated counts into a warning or success notice. They
 * redirect back to Configure whether the import succeeds or fails, so the notice appears on the
 * next page.
 */
using Fendalia.Plugin.Misc.ImportShoptet.Infrastructure;
using Fendalia.Plugin.Misc.ImportShoptet.Presentation.Models;
using Fendalia.Plugin.Misc.ImportShoptet.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.ImportShoptet.Presentation.Controllers;

/// <summary>
/// Attributes limit access to admins and require an antiforgery token on every POST. The import
/// actions add their own permission check on top of this.
/// </summary>
[Area(AreaNames.ADMIN)]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class ImportShoptetController : BasePluginController
{
    private readonly IImportShoptetAdminService _adminService;
    private readonly IShoptetProductImportFacadeService _productFacade;
    private readonly IShoptetCategoryImportFacadeService _categoryFacade;
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ILogger _logger;
    private readonly IPermissionService _permissionService;

    public ImportShoptetController(
        IImportShoptetAdminService adminService,
        IShoptetProductImportFacadeService productFacade,
        IShoptetCategoryImportFacadeService categoryFacade,
        ILocalizationService localizationService,
        INotificationService notificationService,
        ILogger logger,
        IPermissionService permissionService)
    {
        _adminService = adminService;
        _productFacade = productFacade;
        _categoryFacade = categoryFacade;
        _localizationService = localizationService;
        _notificationService = notificationService;
        _logger = logger;
        _permissionService = permissionService;
    }

    /// <summary>
    /// The view path is absolute, so the view is loaded from the plugin folder and not found by
    /// controller naming convention.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        var model = await _adminService.PrepareModelAsync();
        return View("~/Plugins/Fendalia.Plugin.Misc.ImportShoptet/Presentation/Views/Configure.cshtml", model);
    }

    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        // An invalid model is not saved. The page is rebuilt from a newly prepared model, not from
        // the posted one.
        if (!ModelState.IsValid)
        {
            return await Configure();
        }

        await _adminService.SaveAsync(model);
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // The view is returned directly instead of redirecting, so the success notice appears in
        // this same response.
        return await Configure();
    }

    [HttpPost]
    public async Task<IActionResult> ImportProducts(IFormFile importFile)
    {
        // If this check fails, the action returns the access-denied view instead of redirecting.
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
        {
            return AccessDeniedView();
        }

        // A zero-length upload is treated the same as a missing file.
        if (importFile is null || importFile.Length == 0)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.NoFile"));
            return RedirectToAction("Configure");
        }

        try
        {
            // === Zavolání FACADE pro import produktů ===
            var (inserted, updated) = await _productFacade.ImportAsync(importFile);

            // Zero inserts and zero updates counts as a warning, not an error. Any other result,
            // for example (0, 3), counts as success.
            if (inserted == 0 && updated == 0)
            {
                _notificationService.WarningNotification(
                    await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Nothing"));
            }
            else
            {
                _notificationService.SuccessNotification(
                    $"{await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Success")} (Inserted: {inserted}, Updated: {updated})");
            }
        }
        catch (Exception ex)
        {
            // Any exception from the facade is logged with its details and shown to the admin by
            // its message. Control then continues to the redirect.
            await _logger.ErrorAsync("Import Shoptet products failed", ex);
            _notificationService.ErrorNotification("Import failed: " + ex.Message);
        }

        return RedirectToAction("Configure");
    }

    [HttpPost]
    public async Task<IActionResult> ImportCategories(IFormFile importFile)
    {
        if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
        {
            return AccessDeniedView();
        }

        if (importFile is null || importFile.Length == 0)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.NoFile"));
            return RedirectToAction("Configure");
        }

        try
        {
            // === Zavolání FACADE pro import kategorií ===
            var (inserted, updated) = await _categoryFacade.ImportAsync(importFile);

            // Categories use their own nothing-imported key. The success message reuses the
            // product key, tagged with [Categories].
            if (inserted == 0 && updated == 0)
            {
                _notificationService.WarningNotification(
                    await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Categories.Nothing"));
            }
            else
            {
                _notificationService.SuccessNotification(
                    $"{await _localizationService.GetResourceAsync("Plugins.Misc.ImportShoptet.Import.Success")} [Categories] (Inserted: {inserted}, Updated: {updated})");
            }
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync("Import Shoptet categories failed", ex);
            _notificationService.ErrorNotification("Category import failed: " + ex.Message);
        }

        return RedirectToAction("Configure");
    }
}
