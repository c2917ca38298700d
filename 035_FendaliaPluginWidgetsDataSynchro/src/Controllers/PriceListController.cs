/*
 * Admin back-office screens for price lists and price levels, for the price each list holds per
 * product, and for the rows that link them together. There are four kinds of link: levels to
 * lists, lists to customers, levels to customers, and per-level prices to a single list price.
 * Page actions build models from the injected repositories and render Razor files found under
 * viewPath. Form posts write through the repositories, report the outcome with localized
 * notifications, and then redirect or re-render. Grid actions return JSON pages built with
 * PrepareToGridAsync. Each add-popup works in three steps: a GET renders a search model, a list
 * action fills its grid, and a POST inserts only the links that do not exist yet. Deleting a level
 * or a list removes the rows that reference it before the row itself.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelPriceList;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceListConsumer;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Web.Areas.Admin.Models.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Controllers
{
    /// <summary>
    /// AuthorizeAdmin limits every action to admin users, and Area places the routes in the admin
    /// area. AutoValidateAntiforgeryToken makes ASP.NET Core check the antiforgery token on every
    /// POST, so each form and AJAX call must send one.
    /// </summary>
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
    public class PriceListController : BasePluginController
    {
        /// <summary>
        /// Header rows of price lists, each with a name and a code; per-product prices are kept in
        /// the repository below and point back through PriceListId.
        /// </summary>
        private readonly IRepository<PriceList> _priceListRepository;
        /// <summary>
        /// One row per product and price list, holding the base price of that product in that list;
        /// ProductPriceListPriceList pages through these rows.
        /// </summary>
        private readonly IRepository<PriceListPrice> _priceListPriceRepository;
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Links a customer to a price list and carries an Order value that the grid edits; rows
        /// are created only by the customer price-list popup POST.
        /// </summary>
        private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMappingRepository;
        /// <summary>
        /// Links a customer to a price level with its own Order; the popup POST avoids duplicate
        /// pairs by checking for an existing row first.
        /// </summary>
        private readonly IRepository<PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
        /// <summary>
        /// Links a price level to a price list with an Order; PriceLevelPriceEditPopup filters
        /// these by list, and PriceLevelPriceListMappingList pages them.
        /// </summary>
        private readonly IRepository<PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;
        /// <summary>
        /// Per-level price for one list price, keyed by PriceListPriceId and PriceLevelId; these
        /// rows are removed whenever their list price, level or list is deleted here.
        /// </summary>
        private readonly IRepository<PriceLevelPriceListPriceMapping> _priceLevelPriceListPriceMappingRepository;
        private readonly IRepository<PriceLevel> _priceLevelRepository;
        /// <summary>
        /// global:: resolves the name from the root namespace, so this is the platform catalog
        /// Product whatever other Product names are in scope inside this plugin's namespaces.
        /// </summary>
        private readonly IRepository<global::Nop.Core.Domain.Catalog.Product> _productRepository;
        private readonly IProductService _productService;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;
        private readonly ISettingService _settingService;
        private readonly ILogger _logger;
        /// <summary>
        /// Every view in this controller is located by appending a .cshtml file name to this
        /// prefix, so moving the view folder only needs a new default value.
        /// </summary>
        private string viewPath = DataSynchronizationDefaults.PriceListViewPath;
        /// <summary>
        /// All dependencies arrive through the platform's dependency injection and are only stored
        /// here; no action changes them, so the controller keeps no state between requests.
        /// </summary>
        public PriceListController(IRepository<PriceList> priceListRepository,
            IRepository<PriceListPrice> priceListPriceRepository,
            IRepository<global::Nop.Core.Domain.Catalog.Product> productRepository,
            IRepository<PriceLevel> priceLevelRepository,
            IRepository<PriceListCustomerMapping> priceListCustomerMappingRepository,
            IRepository<PriceLevelCustomerMapping> priceLevelCustomerMappingRepository,
            IRepository<PriceLevelPriceListMapping> priceLevelPriceListMappingRepository,
            IRepository<PriceLevelPriceListPriceMapping> priceLevelPriceListPriceMappingRepository,
            IProductService productService,
            ISettingService settingService,
            IStoreContext storeContext,
            ILocalizationService localizationService,
            ILogger logger,
            INotificationService notificationService)
        {
            _priceListRepository = priceListRepository;
            _priceListPriceRepository = priceListPriceRepository;
            _priceLevelRepository = priceLevelRepository;
            _notificationService = notificationService;
            _priceListCustomerMappingRepository = priceListCustomerMappingRepository;
            _priceLevelCustomerMappingRepository = priceLevelCustomerMappingRepository;
            _priceLevelPriceListMappingRepository = priceLevelPriceListMappingRepository;
            _priceLevelPriceListPriceMappingRepository = priceLevelPriceListPriceMappingRepository;
            _productRepository = productRepository;
            _storeContext = storeContext;
            _settingService = settingService;
            _productService = productService;
            _localizationService = localizationService;
            _logger = logger;
        }

        #region List

        /// <summary>
        /// Lists every price level on one page, mapping name, code and price into PriceLevelModel;
        /// an empty table gives an empty list rather than an error.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> PriceLevelIndex()
        {
            var priceLevelList = new ListOfPriceLevelsModel();

            // GetAll reads the whole table in one call with no paging or filter, so the page grows
            // with the number of levels.
            var priceLevels = _priceLevelRepository.GetAll();

            foreach (var item in priceLevels)
            {
                var priceLevelModel = new PriceLevelModel();

                priceLevelModel.Id = item.Id;
                priceLevelModel.Name = item.PriceLevelName;
                priceLevelModel.Code = item.PriceLevelCode;
                priceLevelModel.Price = item.PriceLevelPrice;

                priceLevelList.PriceLevels.Add(priceLevelModel);
            }
            return View(viewPath + "PriceLevelIndex.cshtml", priceLevelList);
        }

        /// <summary>
        /// Lists every price list with its id, name and code for the index page; the default list
        /// and the per-product prices are not shown here.
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> PriceListIndex()
        {
            var priceList = new ListOfPriceListModel();

            // The whole price list table is read at once, in storage order, since no ordering is
            // applied.
            var priceLists = _priceListRepository.GetAll();

            foreach (var item in priceLists)
            {
                var newPriceList = new PriceListModel();

                newPriceList.Id = item.Id;
                newPriceList.Name = item.PriceListName;
                newPriceList.Code = item.PriceListCode;

                priceList.PriceLists.Add(newPriceList);
            }
            return View(viewPath + "PriceListIndex.cshtml", priceList);
        }

        /// <summary>
        /// Shows the empty create form; the submitted form is handled by the POST Create below,
        /// which also chooses between the list and the detail page.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> Create()
        {
            var model = new PriceListModel();

            return View(viewPath + "PriceListCreate.cshtml", model);
        }

        /// <summary>
        /// Shows the empty price level form; the POST overload CreatePriceLevel saves it and
        /// redirects.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> CreatePriceLevel()
        {
            var model = new PriceLevelModel();

            return View(viewPath + "PriceLevelCreate.cshtml", model);
        }

        /// <summary>
        /// Builds the popup that edits one list price and one price for each existing price level.
        /// For example, with levels 1 and 2 and a stored per-level row only for level 1 at 9.50,
        /// row 1 carries that mapping id and 9.50 while row 2 carries Id 0. The POST handler reads
        /// that 0 as "insert".
        /// </summary>
        public virtual async Task<IActionResult> PriceLevelPriceEditPopup(int id)
        {
            // An unknown id leaves the model empty, and the popup still renders with no level rows
            // instead of returning NotFound.
            var priceListPrice = await _priceListPriceRepository.GetByIdAsync(id);

            var model = new PriceListPricePriceLevelPriceEditModel();

            if (priceListPrice != null)
            {
                // get all price levels
                var priceLevels = _priceLevelRepository.GetAll().ToList();

                // get the mapping for the current price list price
                var priceLevelMappings = _priceLevelPriceListMappingRepository.Table
                    .Where(pl => pl.PriceListId == priceListPrice.PriceListId);

                // Id is the list price id, and it comes back in the POST as the key for both the
                // price update and new per-level rows.
                model.Id = priceListPrice.Id;
                model.PriceListId = priceListPrice.PriceListId;

                // retrieve product name
                var product = await _productRepository.GetByIdAsync(priceListPrice.ProductId);
                // If the product row is gone, Name stays unset and the popup still opens with the
                // price fields.
                if (product != null)
                {
                    // The label combines name and SKU, e.g. a product "Chair" with SKU "CH-01"
                    // shows as "Chair (CH-01)".
                    model.Name = $"{product.Name} ({product.Sku})";
                }

                model.Price = priceListPrice.Price;

                // All per-level prices of this list price are read in one query, so the loop below
                // matches them in memory instead of querying once per level.
                var pp = await _priceLevelPriceListPriceMappingRepository.Table
                                              .Where(m => m.PriceListPriceId == priceListPrice.Id).ToListAsync();

                // Rows follow the order of priceLevels, and every level gets a row even if it has
                // no stored price yet.
                foreach (var item in priceLevels)
                {
                    // The second condition repeats the query filter; in effect the match is on
                    // PriceLevelId, and the first matching row wins if a level has several.
                    var plp = pp.FirstOrDefault(plp => plp.PriceLevelId == item.Id
                    && plp.PriceListPriceId == priceListPrice.Id);

                    var plpModel = new PriceLevelPriceListDetailModel();
                    if (plp != null)
                    {
                        plpModel.Id = plp.Id;
                        plpModel.Price = plp.Price;
                    }
                    else
                    {
                        // Id 0 marks a level with no stored per-level price; the POST handler
                        // inserts a new row for such entries instead of loading one.
                        plpModel.Id = 0;
                        // default clears the price; the POST handler reads Price through HasValue
                        // and stores 0 when no value was entered.
                        plpModel.Price = default;
                    }
                    // The row label joins level name and code, e.g. "Retail (R1)".
                    plpModel.Name = item.PriceLevelName + " (" + item.PriceLevelCode + ")";
                    plpModel.PriceLevelId = item.Id;

                    model.PriceLevelPrices.Add(plpModel);
                }
            }

            return View(viewPath + "PriceLevelPriceEditPopup.cshtml", model);
        }

        /// <summary>
        /// ParameterBasedOnFormName sets continueEditing to true when the form posts a field named
        /// "save-continue". In that case the popup reloads on the same list price rather than
        /// closing.
        /// </summary>
        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public virtual async Task<IActionResult> PriceLevelPriceEditPopup(PriceListPricePriceLevelPriceEditModel model, bool continueEditing)
        {
            // On validation failure the posted model is re-rendered as is, so the entered prices
            // stay in the form.
            if (!ModelState.IsValid)
                return View(viewPath + "PriceLevelPriceEditPopup.cshtml", model);

            // The list price is loaded by the posted Id, which the GET put into the model.
            var pricelistprice = await _priceListPriceRepository.GetByIdAsync(model.Id);
            // An empty price field is saved as 0 rather than left unchanged.
            pricelistprice.Price = model.Price.HasValue ? model.Price.Value : 0;

            await _priceListPriceRepository.UpdateAsync(pricelistprice);

            foreach (var item in model.PriceLevelPrices)
            {
                // Id 0 means the GET found no per-level row for this level, so one is created
                // linking the level to this list price; other ids load and update the existing
                // row. An empty price becomes 0 on both paths.
                if (item.Id == 0)
                {
                    var priceLevelPriceListPriceMapping = new PriceLevelPriceListPriceMapping();
                    priceLevelPriceListPriceMapping.Price = item.Price.HasValue ? item.Price.Value : 0;
                    priceLevelPriceListPriceMapping.PriceListPriceId = model.Id;
                    priceLevelPriceListPriceMapping.PriceLevelId = item.PriceLevelId;

                    await _priceLevelPriceListPriceMappingRepository.InsertAsync(priceLevelPriceListPriceMapping);

                }
                else
                {
                    // The existing per-level row is loaded by the id that the GET wrote into the
                    // form.
                    var priceLevelPriceListPriceMapping = await _priceLevelPriceListPriceMappingRepository.GetByIdAsync(item.Id);
                    priceLevelPriceListPriceMapping.Price = item.Price.HasValue ? item.Price.Value : 0;
                    await _priceLevelPriceListPriceMappingRepository.UpdateAsync(priceLevelPriceListPriceMapping);
                }
            }

            // The redirect sends the browser back to the GET popup, which reloads the ids, so
            // newly inserted rows are updated on the next save instead of inserted again.
            if (continueEditing)
            {
                // btnId and formId are read from the current query string and passed unchanged
                // into the redirect, so the reopened popup receives the same values it was opened
                // with.
                var btnId = Request.Query["btnId"].ToString();
                var formId = Request.Query["formId"].ToString();
                return RedirectToAction("PriceLevelPriceEditPopup", new { id = model.Id, btnId=btnId, formId=formId });
            }

            // RefreshPage tells the popup view that saving finished; the empty model means the
            // closed popup carries no data.
            ViewBag.RefreshPage = true;

            var newModel = new PriceListPricePriceLevelPriceEditModel();

            return View(viewPath + "PriceLevelPriceEditPopup.cshtml", newModel);
        }

        /// <summary>
        /// Marks one price list as the default by writing its id into the plugin settings, then
        /// returns to the list index. An id of 0 or below gives NotFound, while an unknown positive
        /// id just redirects with nothing saved.
        /// </summary>
        public virtual async Task<IActionResult> PriceListSetDefault(int id)
        {
            if (id <= 0)
                return NotFound();

            var priceList = await _priceListRepository.GetByIdAsync(id);

            // The default list is kept in the settings (DefaultPriceListId), where the price
            // calculation reads it.
            if (priceList != null)
            {
                // The whole settings object is loaded, one property is changed, and the object is
                // saved back, so other plugin settings keep their stored values.
                var settings = await _settingService.LoadSettingAsync<Shared.Infrastructure.Settings.DataSynchronizationSettings>();
                // The id is stored as text, e.g. list id 7 becomes "7", so any reader of this
                // setting must parse it back.
                settings.DefaultPriceListId = priceList.Id.ToString();
                await _settingService.SaveSettingAsync(settings);
            }

            return RedirectToAction("PriceListIndex");
        }

        /// <summary>
        /// Opens the dialog for adding price lists to a customer; it only carries the customer id.
        /// ConsumerPriceListAddPopupList fills the grid, and the POST overload saves the selection.
        /// </summary>
        public virtual async Task<IActionResult> PriceListCustomerAddPopup(int customerId)
        {
            if (customerId <= 0)
                return NotFound();

            // The customer id travels in the search model so the popup grid and the POST both know
            // which customer to link.
            var model = new PriceListSearchModel();
            model.CustomerId = customerId;

            return View(viewPath + "CustomerAddPriceListPopup.cshtml", model);
        }

        /// <summary>
        /// Opens the dialog for adding price levels to a customer; the grid comes from
        /// ConsumerPriceLevelAddPopupList, and the POST overload creates the links.
        /// </summary>
        public virtual async Task<IActionResult> PriceLevelCustomerAddPopup(int customerId)
        {
            if (customerId <= 0)
                return NotFound();

            var model = new PriceLevelSearchModel();
            model.CustomerId = customerId;

            return View(viewPath + "CustomerAddPriceLevelPopup.cshtml", model);
        }

        /// <summary>
        /// Opens the dialog for adding price levels to a price list.
        /// PriceLevelPriceListAddPopupList fills the grid, and the POST overload inserts the links.
        /// </summary>
        public virtual async Task<IActionResult> PriceLevelPriceListAddPopup(int priceListId)
        {
            if (priceListId <= 0)
                return NotFound();

            var model = new PriceLevelPriceListSearchModel();
            model.PriceListId= priceListId;
            // SetGridPageSize sets the grid's page size defaults, which the grid later sends back
            // as Page and PageSize.
            model.SetGridPageSize();

            return View(viewPath + "AddPriceLevelToPriceListPopup.cshtml", model);
        }

        /// <summary>
        /// FormValueRequired("save") routes only form posts that contain a "save" value to this
        /// overload. It links each selected level to the list once; for example, if levels 3 and 5
        /// are selected and 3 is already linked, only 5 is inserted.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public virtual async Task<IActionResult> PriceLevelPriceListAddPopup(SelectedPriceLevelPriceListModel model)
        {
            // SelectedPriceLevelIds must be set, since ToArray is called on it; unknown ids are
            // simply not returned, so they create nothing.
            var priceLevels = await _priceLevelRepository.GetByIdsAsync(model.SelectedPriceLevelIds.ToArray());

            // With no level found, nothing is inserted and no success message appears, but the
            // popup still signals a refresh below.
            if (priceLevels.Any())
            {
                foreach (var priceLevel in priceLevels)
                {
                    // This existence check runs one query per selected level and keeps a (list,
                    // level) pair from being stored twice; a new link starts with Order 0.
                    if (!await _priceLevelPriceListMappingRepository.Table.AnyAsync(mapping => mapping.PriceListId == model.PriceListId
                    && mapping.PriceLevelId == priceLevel.Id))
                    {
                        var priceLevelPriceListMapping = new PriceLevelPriceListMapping
                        {
                            PriceListId = model.PriceListId,
                            PriceLevelId = priceLevel.Id,
                            Order = 0
                        };
                        await _priceLevelPriceListMappingRepository.InsertAsync(priceLevelPriceListMapping);
                    }
                }
                // The success message is shown once after the loop, even when every selected level
                // was already linked.
                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceLevelAddedToPriceList"), true);

            }

            // RefreshPage tells the popup view to refresh the page that opened it, where the grid
            // of linked levels is shown.
            ViewBag.RefreshPage = true;

            // The fresh search model keeps PriceListId, so the redrawn popup stays bound to the
            // same list.
            var newModel = new PriceLevelPriceListSearchModel();
            newModel.PriceListId = model.PriceListId;

            return View(viewPath + "AddPriceLevelToPriceListPopup.cshtml", newModel);
        }

        /// <summary>
        /// Links each selected price level to the customer unless the pair already exists, with
        /// Order 0 for new links, then redraws the popup with a refresh signal.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public async Task<IActionResult> PriceLevelCustomerAddPopup(CustomerPriceLevelSelectedPriceLevelModel model)
        {
            var priceLevels = await _priceLevelRepository.GetByIdsAsync(model.SelectedPriceLevelIds.ToArray());

            if (priceLevels.Any())
            {
                foreach (var priceLevel in priceLevels)
                {
                    // One existence query per selected level keeps a customer from holding the
                    // same level twice.
                    if (!await _priceLevelCustomerMappingRepository.Table.AnyAsync(mapping => mapping.CustomerId == model.CustomerId
                    && mapping.PriceLevelId == priceLevel.Id))
                    {
                        var priceLevelCustomerMapping = new PriceLevelCustomerMapping
                        {
                            CustomerId = model.CustomerId,
                            PriceLevelId = priceLevel.Id,
                            Order = 0
                        };
                        await _priceLevelCustomerMappingRepository.InsertAsync(priceLevelCustomerMapping);
                    }
                }
                // The message appears once whenever at least one selected level exists, whether or
                // not anything new was inserted.
                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceLevelAddedToCustomer"), true);

            }

            ViewBag.RefreshPage = true;

            // The redrawn popup keeps the customer id so further selections go to the same
            // customer.
            var newModel = new PriceLevelSearchModel();
            newModel.CustomerId= model.CustomerId;

            return View(viewPath + "CustomerAddPriceLevelPopup.cshtml", newModel);
        }

        /// <summary>
        /// Links each selected price list to the customer unless that pair is already stored. New
        /// links start at Order 0, and the customer grid edits that value later.
        /// </summary>
        [HttpPost]
        [FormValueRequired("save")]
        public async Task<IActionResult> PriceListCustomerAddPopup(CustomerPriceListSelectedPriceListModel model)
        {
            // Ids that match no price list are dropped here, so they never reach the insert loop.
            var priceLists = await _priceListRepository.GetByIdsAsync(model.SelectedPriceListIds.ToArray());

            if (priceLists.Any())
            {
                foreach (var priceList in priceLists)
                {
                    // The (customer, list) existence check keeps repeated saves of the same
                    // selection from adding duplicate rows.
                    if (!await _priceListCustomerMappingRepository.Table.AnyAsync(mapping => mapping.CustomerId == model.CustomerId
                    && mapping.PriceListId == priceList.Id))
                    {
                        var priceListCustomerMapping = new PriceListCustomerMapping
                        {
                            CustomerId = model.CustomerId,
                            PriceListId = priceList.Id,
                            Order = 0
                        };
                        await _priceListCustomerMappingRepository.InsertAsync(priceListCustomerMapping);
                    }
                }
                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceListAddedToCustomer"), true);

            }

            ViewBag.RefreshPage = true;

            // The customer id is copied into the new model so the popup grid reloads for the same
            // customer.
            var newModel = new PriceListSearchModel();
            newModel.CustomerId = model.CustomerId;

            return View(viewPath + "CustomerAddPriceListPopup.cshtml", newModel);
        }

        /// <summary>
        /// With "save-continue" the user goes to PriceLevelDetails for the new id; otherwise back to
        /// the index.
        /// </summary>
        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public async Task<IActionResult> CreatePriceLevel(PriceLevelModel model, bool continueEditing)
        {
            // Invalid input re-renders the create form with the posted values and an error
            // notification; nothing is inserted.
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ValidatonError"), true);
                return View(viewPath + "PriceLevelCreate.cshtml", model);
            }

            var newPriceLevel = new PriceLevel();

            newPriceLevel.PriceLevelName = model.Name;
            newPriceLevel.PriceLevelCode = model.Code;
            newPriceLevel.PriceLevelPrice = model.Price;

            // The redirect below reads newPriceLevel.Id, so it relies on the insert filling in the
            // generated key.
            await _priceLevelRepository.InsertAsync(newPriceLevel);

            _notificationService.SuccessNotification("Price Level created");

            // display edit form
            if (continueEditing)
                return RedirectToAction("PriceLevelDetails", new { id = newPriceLevel.Id });

            // redirect to the list
            return RedirectToAction("PriceLevelIndex");
        }

        [HttpPost]
        [ParameterBasedOnFormName("save-continue", "continueEditing")]
        public async Task<IActionResult> Create(PriceListModel model, bool continueEditing)
        {
            // An invalid form returns to the create view with its values and an error message,
            // without touching the database.
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ValidatonError"), true);
                return View(viewPath + "PriceListCreate.cshtml", model);
            }

            // insert new PriceList
            var newPriceList = new PriceList();

            newPriceList.PriceListName = model.Name;
            newPriceList.PriceListCode = model.Code;

            // The redirect below uses newPriceList.Id, which depends on the insert writing the
            // generated key back into the entity.
            await _priceListRepository.InsertAsync(newPriceList);

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.Created"), true);

            // display edit form
            if (continueEditing)
                return RedirectToAction("PriceListDetails", new { id = newPriceList.Id });

            // redirect to the list
            return RedirectToAction("PriceListIndex");
        }

        /// <summary>
        /// Saves the name and code of an existing price list. Validation failure and an unknown id
        /// both go back to the index with an error, so the posted values are not shown again.
        /// </summary>
        [HttpPost()]
        public async Task<IActionResult> Edit(PriceListModel model)
        {
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ValidatonError"), true);
                return RedirectToAction("PriceListIndex");
            }

            // update PriceList
            var priceList = await _priceListRepository.GetByIdAsync(model.Id);

            if (priceList != null)
            {
                priceList.PriceListName = model.Name;
                priceList.PriceListCode = model.Code;
                await _priceListRepository.UpdateAsync(priceList);

                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

                return RedirectToAction("PriceListIndex");
            }

            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceListNotFound"), true);

            return RedirectToAction("PriceListIndex");
        }

        /// <summary>
        /// Updates name, code and price of an existing level. Like Edit, every outcome ends at the
        /// index page, with a success or error notification.
        /// </summary>
        [HttpPost()]
        public async Task<IActionResult> EditPriceLevel(PriceLevelModel model)
        {
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ValidatonError"), true);
                return RedirectToAction("PriceLevelIndex");
            }

            // update PriceLevel
            var priceLevel = await _priceLevelRepository.GetByIdAsync(model.Id);

            if (priceLevel != null)
            {
                priceLevel.PriceLevelName = model.Name;
                priceLevel.PriceLevelCode = model.Code;
                priceLevel.PriceLevelPrice = model.Price;
                await _priceLevelRepository.UpdateAsync(priceLevel);

                _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

                return RedirectToAction("PriceLevelIndex");
            }

            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceLevelNotFound"), true);

            return RedirectToAction("PriceLevelIndex");
        }

        /// <summary>
        /// Inline grid edit of a level-to-list link's Order. The answer is JSON with Result true or
        /// false, and a notification message is queued either way.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PriceLevelPriceListUpdate(int id, int order)
        {
            // An unknown mapping id returns Result false with an error notification and makes no
            // change.
            var priceLevelMapping = await _priceLevelPriceListMappingRepository.GetByIdAsync(id);

            if (priceLevelMapping == null)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceLevelNotFound"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            // Order is set on the loaded entity before the save, so a failed update only affects
            // this request's copy.
            priceLevelMapping.Order = order;

            // A failed save is logged with its exception and reported as Result false instead of
            // being thrown to the grid.
            try
            {
                await _priceLevelPriceListMappingRepository.UpdateAsync(priceLevelMapping);
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync("Error during Price Level Price List update", exc);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// Inline grid edit of one product's base price in a list; the per-level prices stored for
        /// that list price are not changed by this action.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ProductPriceListPriceUpdate(int id, decimal price)
        {
            // The id is that of a list price row; an unknown id gives Result false and a "not
            // found" notification.
            var productPriceListPrice = await _priceListPriceRepository.GetByIdAsync(id);

            if (productPriceListPrice == null)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceListNotFound"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            // The posted decimal is stored as given, with no rounding or range check here.
            productPriceListPrice.Price = price;

            try
            {
                await _priceListPriceRepository.UpdateAsync(productPriceListPrice);
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync("Error during Price update", exc);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// Deletes one list price and then all per-level prices that point to it; any exception
        /// from either call is logged and reported as Result false.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ProductPriceListPriceDelete(int id)
        {
            try
            {
                await _priceListPriceRepository.DeleteAsync(m => m.Id == id);
                // Per-level prices are matched by PriceListPriceId, so every level's row for this
                // list price goes along with it.
                await _priceLevelPriceListPriceMappingRepository.DeleteAsync(m => m.PriceListPriceId == id);
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync("Price of PriceList not deleted", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"), true);
                return Json(new
                {
                    Result = false
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.Deleted"), true);
            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// Deletes a price level together with its customer links, its per-level prices and its
        /// list links, and only then the level row. Success redirects to the level index, while a
        /// failure returns JSON Result false after logging.
        /// </summary>
        public async Task<IActionResult> PriceLevelDelete(int id)
        {
            // Ids of 0 or below return to the index without any delete.
            if (id <= 0)
                return RedirectToAction("PriceLevelIndex");

            try
            {
                // The rows that reference the level are removed before the level itself, so none
                // is left pointing to a removed level.
                await _priceLevelCustomerMappingRepository.DeleteAsync(m => m.PriceLevelId == id);
                await _priceLevelPriceListPriceMappingRepository.DeleteAsync(m => m.PriceLevelId == id);
                await _priceLevelPriceListMappingRepository.DeleteAsync(m => m.PriceLevelId == id);
                await _priceLevelRepository.DeleteAsync(p => p.Id == id);

                return RedirectToAction("PriceLevelIndex");
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync("PriceLevel not deleted", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"), true);
                return Json(new
                {
                    Result = false
                });
            }
        }

        /// <summary>
        /// Deletes a price list and everything tied to it: per-level prices of its list prices,
        /// customer links, the list prices, level links, and finally the list. Ids of 0 or below
        /// only redirect.
        /// </summary>
        public async Task<IActionResult> PriceListDelete(int id)
        {
            if (id <= 0)
                return RedirectToAction("PriceListIndex");

            try
            {
                // The list prices are read before anything is deleted, because their ids are the
                // only way to find the per-level prices below.
                var priceListPrices = await _priceListPriceRepository.GetAllAsync(query => query.Where(plp => plp.PriceListId == id));
                // Per-level rows are matched against the ids read above; for example, if list 4
                // has prices 10 and 11, every per-level row with PriceListPriceId 10 or 11 is
                // removed.
                await _priceLevelPriceListPriceMappingRepository.DeleteAsync(plp => priceListPrices.Any(p => p.Id == plp.PriceListPriceId));
                await _priceListCustomerMappingRepository.DeleteAsync(m => m.PriceListId == id);
                // The list prices are deleted only after their per-level rows, since those could
                // not be found once the list prices are gone.
                await _priceListPriceRepository.DeleteAsync(p => p.PriceListId == id);
                await _priceLevelPriceListMappingRepository.DeleteAsync(m => m.PriceListId == id);
                // The price list row goes last, after every row that references it by PriceListId.
                await _priceListRepository.DeleteAsync(p => p.Id == id);

                return RedirectToAction("PriceListIndex");
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync("PriceList not deleted", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"), true);
                return Json(new
                {
                    Result = false
                });
            }

        }

        /// <summary>
        /// Renders the detail page of one list. The page holds only the header and the grid
        /// settings, while the price rows are fetched by ProductPriceListPriceList using
        /// PriceListId.
        /// </summary>
        public async Task<IActionResult> PriceListDetails(int id)
        {

            // Ids of 0 or below render the detail view with an empty search model.
            if (id <= 0)
                return View(viewPath + "PriceListDetail.cshtml", new PriceSearchModel());

            var model = new PriceSearchModel();

            var priceList = await _priceListRepository.GetByIdAsync(id);

            model.PriceListId = priceList.Id;
            model.PriceListCode = priceList.PriceListCode;
            // A null name is shown as an empty string, while a null code is passed on unchanged.
            model.PriceListName = priceList.PriceListName == null ? "" : priceList.PriceListName;

            // Sets the page size defaults for the price grid that the detail view loads.
            model.SetGridPageSize();

            return View(viewPath + "PriceListDetail.cshtml", model);
        }

        public async Task<IActionResult> PriceLevelDetails(int id)
        {

            if (id <= 0)
                return View((new PriceSearchModel()));

            var model = new PriceSearchModel();

            var priceList = await _priceListRepository.GetByIdAsync(id);

            model.PriceListId = priceList.Id;
            // The title combines name and code, e.g. "Retail (R1)".
            model.PriceListName = priceList.PriceListName + " (" + priceList.PriceListCode + ")";

            return View(viewPath + "PriceLevelDetail.cshtml", model);
        }

        /// <summary>
        /// Adds a price 0 row to list id for every product that has none yet, then renders the list
        /// detail page. Running it twice adds nothing new. For example, with products 1, 2 and 3
        /// where product 2 already has a price, rows for products 1 and 3 are inserted.
        /// </summary>
        [HttpGet()]
        public async Task<IActionResult> AddAllProducts(int id)
        {
            // Ids of 0 or below render the action-named view with an empty PriceListModel, and no
            // rows are inserted.
            if (id <= 0)
                return View(new PriceListModel());

            var model = new PriceSearchModel();

            try
            {
                // Every product row is read at once, so the loop below runs once per product in
                // the catalog.
                var products = _productRepository.GetAll();

                foreach (var product in products)
                {
                    // The existence check queries the price table once per product, matching
                    // product and list together.
                    if (_priceListPriceRepository.GetAll().FirstOrDefault(plp => plp.ProductId == product.Id && plp.PriceListId == id) == null)
                    {
                        var priceListPrice = new PriceListPrice();

                        // New rows start at price 0 and are expected to be filled in later through
                        // the grid editor.
                        priceListPrice.Price = 0;
                        priceListPrice.PriceListId = id;
                        priceListPrice.ProductId = product.Id;

                        await _priceListPriceRepository.InsertAsync(priceListPrice);
                    }
                }

                // The list header is read after the inserts, so the rendered detail page shows the
                // list the rows were added to.
                var priceList = await _priceListRepository.GetByIdAsync(id);
                model.PriceListName = priceList.PriceListName;
                model.PriceListCode = priceList.PriceListCode;
                model.PriceListId = priceList.Id;

                model.SetGridPageSize();
            }
            catch (Exception exception)
            {
                // Errors during the loop are logged and returned as JSON Result false; rows
                // inserted before the failure stay stored.
                _logger.Error("Price not added to PriceList", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"), true);
                return Json(new
                {
                    Result = false
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

            return View(viewPath + "PriceListDetail.cshtml", model);
        }

        /// <summary>
        /// Adds one product price to a list from the detail page and then reloads that page.
        /// Validation and lookup errors render the action-named view with the posted model.
        /// </summary>
        [HttpPost()]
        public async Task<IActionResult> AddPriceListPrice(PriceListPriceModel model)
        {
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ValidatonError"), true);
                return View(model);
            }

            PriceList priceList = await _priceListRepository.GetByIdAsync(model.PriceListId);
            // A missing list stops the insert and shows a load error.
            if (priceList == null)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.LoadError"), true);
                return View(model);
            }

            if (_priceListPriceRepository.GetAll().FirstOrDefault(plp => plp.PriceListId != model.PriceListId && plp.ProductId == int.Parse(model.ProductId)) != null)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.PriceInPriceListExists"), true);
            }

            var priceListPrice = new PriceListPrice();

            priceListPrice.Price = model.Price;
            priceListPrice.PriceListId = model.PriceListId;
            // ProductId arrives as text and is parsed with int.Parse, so a non-numeric value
            // throws a FormatException instead of reaching the try block below.
            priceListPrice.ProductId = int.Parse(model.ProductId);

            // Only the insert is guarded; a failure is logged and answered with JSON Result false
            // instead of the redirect.
            try
            {

                await _priceListPriceRepository.InsertAsync(priceListPrice);
            }
            catch (Exception exception)
            {
                _logger.Error("Price not added to PriceList", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"), true);
                return Json(new
                {
                    Result = false
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

            // Success goes back to the detail page of the same list, whose grid then shows the new
            // row.
            return RedirectToAction("PriceListDetails", new { id = model.PriceListId });
        }

        /// <summary>
        /// Inline grid edit of the Order of one customer-to-list link; it returns Result false for
        /// an unknown id or a failed save, and true otherwise.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PriceListCustomerMappingUpdate(int id, int order)
        {
            var priceLevelMapping = await _priceListCustomerMappingRepository.GetByIdAsync(id);

            if (priceLevelMapping == null)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.NotFound"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            // The new Order is stored as sent, with no check for range or uniqueness among the
            // customer's links.
            priceLevelMapping.Order = order;

            try
            {
                await _priceListCustomerMappingRepository.UpdateAsync(priceLevelMapping);
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync("PriceList Consumer mapping not updated", exc);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.UpdateError"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// Deletes one customer-to-list link by loading it and passing the entity to DeleteAsync;
        /// any exception becomes Result false with a delete-error message.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PriceListCustomerMappingDelete(int id)
        {
            try
            {
                var priceLevelMapping = await _priceListCustomerMappingRepository.GetByIdAsync(id);
                await _priceListCustomerMappingRepository.DeleteAsync(priceLevelMapping);

            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync("PriceList Consumer mapping not deleted", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"), true);
                return Json(new
                {
                    Result = false
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.Deleted"), true);
            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// Deletes one level-to-list link by its id, using a predicate, so no row is loaded first.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PriceLevePriceListMappingDelete(int id)
        {
            try
            {
                await _priceLevelPriceListMappingRepository.DeleteAsync(m => m.Id == id);
            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync("PriceList PriceLevel mapping not deleted", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"), true);
                return Json(new
                {
                    Result = false
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.Deleted"), true);
            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// JSON grid of the levels linked to one price list. The grid's Page is 1-based while the
        /// repository takes a 0-based page index, hence the minus one: Page 2 with PageSize 10
        /// returns rows 11 to 20.
        /// </summary>
        public async Task<IActionResult> PriceLevelPriceListMappingList(PriceLevelPriceListSearchModel searchModel)
        {
            var mappings = await _priceLevelPriceListMappingRepository.GetAllPagedAsync(query =>
            {
                // Only links of the list in the search model are paged; an unset PriceListId
                // matches only links stored with that same value.
                query = query.Where(mapping => mapping.PriceListId == searchModel.PriceListId);

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceLevelPriceListPagedListModel()
                .PrepareToGridAsync(searchModel, mappings, () =>
                {
                    var models = new List<PriceLevelPriceListDetailModel>();
                    foreach (var item in mappings)
                    {
                        // Each row loads its level separately, one query per link on the page.
                        var priceLevel = _priceLevelRepository.GetById(item.PriceLevelId);

                        // Links whose level no longer exists are left out, so a page can hold
                        // fewer rows than the total reported by mappings.
                        if (priceLevel != null)
                        {
                            // The row Id is the link id, not the level id, because the Order
                            // update and delete actions expect link ids.
                            var model = new PriceLevelPriceListDetailModel
                            {
                                Id = item.Id,
                                Code = priceLevel.PriceLevelCode,
                                Name = priceLevel.PriceLevelName,
                                Order = item.Order

                            };

                            models.Add(model);
                        }

                    }
                    return models.ToAsyncEnumerable();
                });

            return Json(gridModel);
        }

        /// <summary>
        /// JSON grid of the price levels linked to one customer, paged the same way as the list
        /// grid above, with each row showing the level's code, price and name.
        /// </summary>
        public async Task<IActionResult> PriceLevelCustomerMappingList(PriceLevelCustomerMappingSearchModel searchModel)
        {
            var mappings = await _priceLevelCustomerMappingRepository.GetAllPagedAsync(query =>
            {
                query = query.Where(mapping => mapping.CustomerId == searchModel.CustomerId);
                query.OrderBy(mapping => mapping.PriceLevelId);

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceLevelCustomerMappingPagedListModel()
                .PrepareToGridAsync(searchModel, mappings, () =>
                {
                    var models = new List<PriceLevelCustomerMappingModel>();
                    foreach (var item in mappings)
                    {
                        // The level is fetched per row; links to missing levels are skipped, and
                        // the paging totals still count them.
                        var priceLevel = _priceLevelRepository.GetById(item.PriceLevelId);

                        if (priceLevel != null)
                        {
                            // Id is the link id, used by PriceLevelCustomerMappingUpdate and
                            // PriceLevelCustomerMappingDelete.
                            var model = new PriceLevelCustomerMappingModel
                            {
                                Id = item.Id,
                                Code = priceLevel.PriceLevelCode,
                                Price = priceLevel.PriceLevelPrice,
                                Name = priceLevel.PriceLevelName,
                                Order = item.Order

                            };

                            models.Add(model);
                        }

                    }
                    return models.ToAsyncEnumerable();
                });

            // Sets page size defaults on the search model carried by the returned grid model
            // before it is sent as JSON.
            gridModel.PriceLevelCustomerMappingSearchModel.SetGridPageSize();

            return Json(gridModel);
        }

        /// <summary>
        /// Inline edit of the Order of a customer-to-level link, answered with JSON Result and a
        /// notification.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PriceLevelCustomerMappingUpdate(int id, int order)
        {
            // An unknown id is answered with Result false before anything is changed.
            var priceLevelMapping = await _priceLevelCustomerMappingRepository.GetByIdAsync(id);

            if (priceLevelMapping == null)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.NotFound"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            priceLevelMapping.Order = order;

            try
            {
                await _priceLevelCustomerMappingRepository.UpdateAsync(priceLevelMapping);
            }
            catch (Exception exc)
            {
                await _logger.ErrorAsync("PriceList Consumer mapping not updated", exc);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.UpdateError"), true);
                return Json(new
                {
                    Result = false,
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"), true);

            return Json(new
            {
                Result = true
            });
        }

        /// <summary>
        /// Deletes one customer-to-level link after loading it by id; failures are logged and
        /// answered with Result false.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PriceLevelCustomerMappingDelete(int id)
        {
            try
            {
                var priceLevelMapping = await _priceLevelCustomerMappingRepository.GetByIdAsync(id);
                await _priceLevelCustomerMappingRepository.DeleteAsync(priceLevelMapping);

            }
            catch (Exception exception)
            {
                await _logger.ErrorAsync("PriceList Consumer mapping not deleted", exception);
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"), true);
                return Json(new
                {
                    Result = false
                });
            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.Deleted"), true);
            return Json(new
            {
                Result = true
            });
        }


        /// <summary>
        /// JSON grid of the price lists linked to one customer, paged from the grid's 1-based page
        /// number and built with one price list lookup per link.
        /// </summary>
        public async Task<IActionResult> PriceListCustomerMappingList(PriceListCustomerMappingSearchModel searchModel)
        {
            var mappings = await _priceListCustomerMappingRepository.GetAllPagedAsync(query =>
            {
                query = query.Where(mapping => mapping.CustomerId == searchModel.CustomerId);
                query.OrderBy(mapping => mapping.PriceListId);

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceListCustomerMappingPagedListModel()
                .PrepareToGridAsync(searchModel, mappings, () =>
                {
                    var models = new List<PriceListCustomerMappingModel>();
                    foreach (var item in mappings)
                    {
                        // A link whose price list is missing produces no row.
                        var priceList = _priceListRepository.GetById(item.PriceListId);

                        if (priceList != null)
                        {
                            // The row Id is the link id, which the customer grid sends back to
                            // PriceListCustomerMappingUpdate and PriceListCustomerMappingDelete.
                            var model = new PriceListCustomerMappingModel
                            {
                                Id = item.Id,
                                Code = priceList.PriceListCode,
                                Name = priceList.PriceListName,
                                Order = item.Order
                                    
                            };

                            models.Add(model);
                        }

                    }
                    return models.ToAsyncEnumerable();
                });

            gridModel.PriceListCustomerMappingSearchModel.SetGridPageSize();

            return Json(gridModel);
        }

        /// <summary>
        /// Search grid for the popup that adds price levels to a customer. Name and code filters
        /// are substring matches combined with AND, so name "Ret" with code "R" keeps only levels
        /// matching both. Levels the customer already has are still listed; the POST skips them.
        /// </summary>
        public async Task<IActionResult> ConsumerPriceLevelAddPopupList(PriceLevelSearchModel searchModel)
        {

            var priceLevels = await _priceLevelRepository.GetAllPagedAsync(query =>
            {
                // An empty or null search field adds no filter, so with both empty every level is
                // paged.
                if (!string.IsNullOrEmpty(searchModel.SearchPriceLevelName))
                {
                    query = query.Where(p =>
                        p.PriceLevelName.Contains(searchModel.SearchPriceLevelName));
                }
                if (!string.IsNullOrEmpty(searchModel.SearchPriceLevelCode))
                {
                    query = query.Where(p =>
                        p.PriceLevelCode.Contains(searchModel.SearchPriceLevelCode));
                }

                query.OrderBy(p => p.PriceLevelName);

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceLevelPagedListModel()
                    .PrepareToGridAsync(searchModel, priceLevels, () =>
                    {
                        var models = new List<PriceLevelModel>();

                        foreach (var item in priceLevels)
                        {
                            // Only id, name and code are sent; the level price is not part of this
                            // grid.
                            var model = new PriceLevelModel
                            {
                                Id = item.Id,
                                Name = item.PriceLevelName,
                                Code = item.PriceLevelCode,
                            };

                            models.Add(model);
                        }

                        return models.ToAsyncEnumerable();
                    });

            return Json(gridModel);
        }

        /// <summary>
        /// Search grid for the popup that adds price lists to a customer; name and code filters are
        /// optional substring matches that must both hold when both are given.
        /// </summary>
        public async Task<IActionResult> ConsumerPriceListAddPopupList(PriceListSearchModel searchModel)
        {

            var priceLists = await _priceListRepository.GetAllPagedAsync(query =>
            {
                // A blank name filter is skipped rather than matching only empty names.
                if (!string.IsNullOrEmpty(searchModel.SearchPriceListName))
                {
                    query = query.Where(p =>
                        p.PriceListName.Contains(searchModel.SearchPriceListName));
                }
                if (!string.IsNullOrEmpty(searchModel.SearchPriceListCode))
                {
                    query = query.Where(p =>
                        p.PriceListCode.Contains(searchModel.SearchPriceListCode));
                }

                query.OrderBy(p => p.PriceListName);

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceListPagedListModel()
                    .PrepareToGridAsync(searchModel, priceLists, () =>
                    {
                        var models = new List<PriceListModel>();

                        foreach (var item in priceLists)
                        {
                            // Rows carry id, name and code, and the selected ids are posted back
                            // to PriceListCustomerAddPopup.
                            var model = new PriceListModel
                            {
                                Id = item.Id,
                                Name = item.PriceListName,
                                Code = item.PriceListCode,
                            };

                            models.Add(model);
                        }

                        return models.ToAsyncEnumerable();
                    });

            return Json(gridModel);
        }

        /// <summary>
        /// Search grid for the popup that links price levels to a list, filtered the same way as
        /// the customer level search. The search model's PriceListId is not used in the query, so
        /// already linked levels also appear; the POST skips them.
        /// </summary>
        public async Task<IActionResult> PriceLevelPriceListAddPopupList(PriceLevelPriceListSearchModel searchModel)
        {

            var priceLevels = await _priceLevelRepository.GetAllPagedAsync(query =>
            {
                // Name and code filters each apply only when filled in, and are combined with AND
                // when both are given.
                if (!string.IsNullOrEmpty(searchModel.SearchPriceLevelName))
                {
                    query = query.Where(p =>
                        p.PriceLevelName.Contains(searchModel.SearchPriceLevelName));
                }
                if (!string.IsNullOrEmpty(searchModel.SearchPriceLevelCode))
                {
                    query = query.Where(p =>
                        p.PriceLevelCode.Contains(searchModel.SearchPriceLevelCode));
                }

                query.OrderBy(p => p.PriceLevelName);

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceLevelPagedListModel()
                    .PrepareToGridAsync(searchModel, priceLevels, () =>
                    {
                        var models = new List<PriceLevelModel>();

                        foreach (var item in priceLevels)
                        {
                            // The ids of the selected rows are what PriceLevelPriceListAddPopup
                            // receives in SelectedPriceLevelIds.
                            var model = new PriceLevelModel
                            {
                                Id = item.Id,
                                Name = item.PriceLevelName,
                                Code = item.PriceLevelCode,
                            };

                            models.Add(model);
                        }

                        return models.ToAsyncEnumerable();
                    });

            return Json(gridModel);
        }

        /// <summary>
        /// Price grid rows of one list, for the products that match the name keyword. The product
        /// ids go into the price query as a Contains filter.
        /// </summary>
        public async Task<IActionResult> ProductPriceListPriceList(PriceSearchModel searchModel)
        {
            // The product search runs first and only with the keyword, so this list of products
            // decides which price rows can appear.
            var products = await _productService.SearchProductsAsync(
                keywords: searchModel.SearchProductName);
            // The ids are taken from the search result and become the Contains filter in the price
            // query below.
            var productIds = products.Select(p => p.Id);

            var prices = await _priceListPriceRepository.GetAllPagedAsync(query =>
            {
                // A row must belong to the requested list and to a product found by the search,
                // and only those rows are paged, with Page converted to a 0-based index.
                query = query.Where(p => p.PriceListId == searchModel.PriceListId && productIds.Contains(p.ProductId));

                return query;
            }, searchModel.Page - 1, searchModel.PageSize);

            var gridModel = await new PriceOfPriceListListModel()
                                         .PrepareToGridAsync(searchModel, prices, () =>
                                         {
                                             var models = new List<PriceListPriceModel>();

                                             foreach (var item in prices)
                                             {
                                                 var priceListPrice = new PriceListPriceModel();
                                                 priceListPrice.Id = item.Id;
                                                 // Only the base list price is shown; per-level
                                                 // prices are edited through
                                                 // PriceLevelPriceEditPopup.
                                                 priceListPrice.Price = item.Price;

                                                 // The product is loaded separately for each row to
                                                 // build the label.
                                                 var product = _productRepository.GetById(item.ProductId);
                                                 // ProductId is sent as text, matching the string
                                                 // field that AddPriceListPrice parses back into an
                                                 // int.
                                                 priceListPrice.ProductId = item.ProductId.ToString();
                                                 // The label combines name and SKU, e.g. "Chair
                                                 // (CH-01)".
                                                 priceListPrice.ProductName = product.Name + " (" + product.Sku + ")";

                                                 models.Add(priceListPrice);
                                             }

                                             return models.ToAsyncEnumerable();
                                         });

            return Json(gridModel);
        }
        #endregion
    }
}
