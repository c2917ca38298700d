/*
 * An admin-only configuration page for the Elasticsearch search plugin. The GET Configure action
 * loads the store-scoped settings into a model, adds live index statistics from
 * ElasticUtilsService and renders the view. The POST Configure action saves SearchActive and
 * ServerAddress for the active store scope, then rebuilds the page by calling the GET action.
 * CreateAndIndex creates the index, then indexes all products, and redirects back to the page.
 * Every action checks the plugin-management permission first.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Models;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Controllers
{
    /// <summary>
    /// Limits the controller to authorized admins in the admin area, and requires a valid
    /// antiforgery token on POST actions.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class ElasticFulltextSearchController : BasePluginController
    {
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ElasticIndexCreationService _indexCreationService;
        private readonly ElasticIndexingService _indexingService;
        private readonly ElasticUtilsService _elasticUtilsService;
        private readonly ILogger _logger;
        private readonly IWorkContext _workContext;

        public ElasticFulltextSearchController(
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IStoreContext storeContext,
            ElasticIndexCreationService indexCreationService,
            ElasticIndexingService indexingService,
            ElasticUtilsService elasticUtilsService,
            ILogger logger
            , IWorkContext workContext)
        {
            this._localizationService = localizationService;
            this._notificationService = notificationService;
            this._permissionService = permissionService;
            this._settingService = settingService;
            this._storeContext = storeContext;
            this._indexCreationService = indexCreationService;
            this._indexingService = indexingService;
            this._elasticUtilsService = elasticUtilsService;
            this._logger = logger;
            this._workContext = workContext;
        }

        /// <summary>
        /// Builds the page from stored settings, then overlays statistics. A failure while reading
        /// statistics never blocks the page.
        /// </summary>
        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // A scope of 0 means the shared settings for all stores. A positive value loads that
            // store's values, falling back to the shared ones.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings   = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(storeScope);

            // Základní model z nastavení
            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = storeScope,
                SearchActive                  = settings.SearchActive,
                ServerAddress                 = settings.ServerAddress,
                ConnectionsCount              = settings.ConnectionsCount,
                IndexName                     = settings.IndexName,
            };

            // Connection, missing-server and response errors from the statistics calls all land in
            // the catch below, so the page still renders with placeholder text.
            try
            {
                var indexName = settings.IndexName;
                 
                // Count and size are requested only when the index exists. Otherwise placeholders
                // are shown.
                if (await _elasticUtilsService.IndexExistsAsync(indexName))
                {
                    var docCount  = await _elasticUtilsService.GetDocumentCountAsync(indexName);
                    var sizeStr   = await _elasticUtilsService.GetIndexSizeAsync(indexName);
                    // A null count, from an invalid count response, shows as "-". A count of 1500
                    // shows as "1500".
                    model.IndexedProductsCount = docCount?.ToString() ?? "-";
                    model.IndexSize            = sizeStr ?? "-";
                }
                else
                {
                    // Index neexistuje => nastavíme proměnné
                    model.IndexedProductsCount = "Index neexistuje";
                    model.IndexSize            = "-";
                    model.ConnectionsCount     = "-";
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with its details, while the page only shows the error
                // placeholder.
                await _logger.ErrorAsync("ElasticFulltextSearch: An error occurred while retrieving statistics.", ex);
                model.IndexedProductsCount = "Chyba";
                model.IndexSize            = "Chyba";
                model.ConnectionsCount     = "Chyba";
            }

            // Pokud je storeScope > 0, nastavíme OverrideForStore
            if (storeScope > 0)
            {
                // These flags are read only for a specific store, so the view's override
                // checkboxes show whether that store has its own stored value.
                model.SearchActive_OverrideForStore = await _settingService
                    .SettingExistsAsync(settings, x => x.SearchActive, storeScope);
                model.ServerAddress_OverrideForStore = await _settingService
                    .SettingExistsAsync(settings, x => x.ServerAddress, storeScope);
            }

            // The full plugin path is given because the plugin's views are not in the default view
            // location.
            return View("~/Plugins/Fendalia.Plugin.Misc.ElasticFulltextSearch/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// Uložení konfigurace
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // The POST action checks the permission again on its own, separately from the GET
            // action.
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // On invalid input, the page is rebuilt from the stored settings, not from the posted
            // values.
            if (!ModelState.IsValid)
                return await Configure();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings   = await _settingService.LoadSettingAsync<ElasticFulltextSearchSettings>(storeScope);

            // Only these two fields are copied from the form. IndexName and ConnectionsCount in
            // the posted model are ignored.
            settings.SearchActive = model.SearchActive;
            settings.ServerAddress = model.ServerAddress;

            // In a store scope, this stores or removes the store-specific value according to the
            // override flag. The final false skips cache clearing here, which is done once below.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SearchActive, model.SearchActive_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ServerAddress, model.ServerAddress_OverrideForStore, storeScope, false);

            // Clears the settings cache so the reload in the GET action reads the values just
            // saved.
            await _settingService.ClearCacheAsync();

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"), true);

            // Returns the freshly built GET page, so the saved settings and current statistics
            // appear together.
            return await Configure();
        }
        
        /// <summary>
        /// Vytvoří nebo aktualizuje index a indexuje produkty.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> CreateAndIndex()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
                return AccessDeniedView();

            // Index creation must finish before products are indexed. If creation throws, indexing
            // is skipped and the exception message is shown to the admin.
            try
            {
                // 1) Vytvoření indexu
                await _indexCreationService.CreateIndexAsync();

                // 2) Indexace produktů
                await _indexingService.IndexAllProductsAsync();

                _notificationService.SuccessNotification("Index byl vytvořen a produkty naindexovány.", true);
            }
            catch (Exception ex)
            {
                _notificationService.ErrorNotification("Chyba při vytváření nebo indexaci: " + ex.Message, true);
            }

            // Redirects after the POST. The notifications above are flagged to persist, so they
            // appear on the redirected page.
            return RedirectToAction("Configure");
        }
    }
}
