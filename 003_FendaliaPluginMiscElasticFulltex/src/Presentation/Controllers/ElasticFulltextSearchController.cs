/*
 * Serves the plugin's admin configuration page. Each action first checks the manage-plugins
 * permission and then delegates to the admin service. The GET action builds the model, the POST
 * Configure action saves settings and shows the page again, and CreateAndIndex runs index creation
 * plus a full reindex, then redirects back with a success or error notification.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Models;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Controllers;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Controllers
{
    /// <summary>
    /// Limits access to admins in the Admin area and validates antiforgery tokens on POST actions.
    /// </summary>
    [AuthorizeAdmin]
    [Area("Admin")]
    [AutoValidateAntiforgeryToken]
    public class ElasticFulltextSearchController : BasePluginController
    {
        private readonly IElasticFulltextAdminService _adminService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ILocalizationService _localizationService;

        public ElasticFulltextSearchController(
            IElasticFulltextAdminService adminService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ILocalizationService localizationService)
        {
            _adminService = adminService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _localizationService = localizationService;
        }

        /// <summary>
        /// GET – render configuration page
        /// </summary>
        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            var model = await _adminService.PrepareModelAsync();
            // The full view path is given because the view lives in the plugin's own folder.
            return View("~/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch/Presentation/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// POST – save settings
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // An invalid post re-renders from a freshly prepared model, so the submitted values
            // are not shown back.
            if (!ModelState.IsValid)
                return await Configure();

            await _adminService.SaveSettingsAsync(model);

            var success = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            _notificationService.SuccessNotification(success, true);

            // The view is rendered straight from the POST with no redirect, so a browser refresh
            // resubmits the form.
            return await Configure();
        }

        /// <summary>
        /// POST – run Create index + full reindex
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> CreateAndIndex()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // Failure comes back in the tuple, and its message is appended to the error
            // notification shown to the admin.
            var (success, message) = await _adminService.CreateAndIndexAsync();
            if (success)
                _notificationService.SuccessNotification("Index byl vytvořen a produkty naindexovány.", true);
            else
                _notificationService.ErrorNotification("Chyba při vytváření nebo indexaci: " + message, true);

            // Redirecting after this POST lands the admin on the GET page, so a refresh does not
            // rerun indexing.
            return RedirectToAction("Configure");
        }
    }
}
