/*
 * Serves the admin pages for price lists, price levels, the per-product prices inside a price
 * list, and the links between these and customers. Each action reads and writes the plugin's
 * repositories directly, copying entity fields into view models for pages and JSON grids, and
 * copying posted models back into entities. Four mapping tables join the data: price list to
 * customer, price level to customer, price level to price list, and price level to one price-list
 * price row. The delete actions remove the matching mapping rows as well as the parent row. Popup
 * POST actions set ViewBag.RefreshPage and return a fresh model so the opener page can reload its
 * grid, and the grid list actions turn the grid's 1-based page number into the repository's
 * 0-based page index.
 */
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Fendalia.Plugin.Widgets.PriceList.Models;
using Fendalia.Plugin.Widgets.PriceList.Models.Configuration;
using Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer;
using Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelPriceList;
using Fendalia.Plugin.Widgets.PriceList.Models.PriceListConsumer;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.PriceList.Controller;

/// <summary>
/// Area("Admin") places the routes under the admin area and AuthorizeAdmin limits them to admin
/// users; AutoValidateAntiforgeryToken checks the antiforgery token on POST and other unsafe
/// methods, so every posting form and AJAX call has to send one.
/// </summary>
[Area("Admin")]
[AuthorizeAdmin]
[AutoValidateAntiforgeryToken]
public class PriceListController : BasePluginController
{
    #region Ctor

    /// <summary>
    /// Holds the price list headers (name, code, IsDefault); the price rows, the mappings and the
    /// delete actions all refer to these by PriceListId.
    /// </summary>
    private readonly IRepository<Domain.PriceList> _priceListRepository;
    /// <summary>
    /// Holds one price per product per price list (ProductId, PriceListId, Price); the per-level
    /// prices hang off these rows by their Id.
    /// </summary>
    private readonly IRepository<Domain.PriceListPrice> _priceListPriceRepository;
    private readonly IRepository<PriceLevel> _priceLevelRepository;
    private readonly INotificationService _notificationService;
    private readonly IRepository<PriceListCustomerMapping> _priceListCustomerMappingRepository;
    private readonly IRepository<PriceLevelCustomerMapping> _priceLevelCustomerMappingRepository;
    /// <summary>
    /// Links price levels to a price list and carries an Order value; the edit popup lists only the
    /// levels that are linked here.
    /// </summary>
    private readonly IRepository<PriceLevelPriceListMapping> _priceLevelPriceListMappingRepository;
    /// <summary>
    /// Holds one price per price level for a single price-list price row, keyed by PriceListPriceId
    /// and PriceLevelId.
    /// </summary>
    private readonly IRepository<PriceLevelPriceListPriceMapping> _priceLevelPriceListPriceMappingRepository;
    private readonly IRepository<Product> _productRepository;
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;
    private readonly ILocalizationService _localizationService;
    private readonly ISettingService _settingService;
    private readonly ILogger _logger;

    /// <summary>
    /// Every View call in this controller concatenates this prefix directly with a file name, so
    /// this one value decides the folder of all the views below.
    /// </summary>
    private string viewPath = PriceListDefaults.PriceListViewPath;

    /// <summary>
    /// Receives all dependencies from the dependency injection container and only stores them; no
    /// work happens until an action runs.
    /// </summary>
    public PriceListController(
        IRepository<Domain.PriceList> priceListRepository,
        IRepository<Domain.PriceListPrice> priceListPriceRepository,
        IRepository<Product> productRepository,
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
    #endregion

    #region Methods
    /// <summary>
    /// Shows the settings page for the store scope currently chosen in the admin, and only
    /// LowestPricePriority is carried into the model.
    /// </summary>
    public async Task<IActionResult> Configure()
    {
        // Load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        // Settings are loaded for that scope, so the value shown is the one stored for that scope
        // as the settings service resolves it.
        var priceListPluginSettings = await _settingService.LoadSettingAsync<PriceListPluginSettings>(storeScope);

        var model = new ConfigurationModel
        {
            LowestPricePriority = priceListPluginSettings.LowestPricePriority,
            ActiveStoreScopeConfiguration = storeScope
        };

        return View(viewPath + "Configure.cshtml", model);
    }
    /// <summary>
    /// Saves the setting for the active store scope; an invalid post falls back to the GET action,
    /// which rebuilds the model from stored settings, so the posted values are not shown again.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Configure(ConfigurationModel model)
    {
        if (!ModelState.IsValid)
            return await Configure();

        //load settings for a chosen store scope
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var priceListPluginSettings = await _settingService.LoadSettingAsync<PriceListPluginSettings>(storeScope);

        //save settings
        priceListPluginSettings.LowestPricePriority = model.LowestPricePriority;

        // Saves only the LowestPricePriority key; the last argument turns off cache clearing for
        // this one save, and the explicit ClearCacheAsync call below clears it once afterwards.
        await _settingService.SaveSettingAsync(priceListPluginSettings, x => x.LowestPricePriority, storeScope, false);

        //now clear settings cache
        await _settingService.ClearCacheAsync();

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

        // Returns the GET result, so the page shows the value read back from settings after the
        // save, not the posted model.
        return await Configure();
    }

    /// <summary>
    /// Lists every price level without paging or filtering, copying id, name, code and price into
    /// the view model.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> PriceLevelIndex()
    {
        var model = new ListOfPriceLevelsModel();
        // Load all Price Levels and create an array for the view
        var priceLevels = _priceLevelRepository.GetAll();
        foreach (PriceLevel level in priceLevels)
        {
            var m = new PriceLevelModel();
            m.Id = level.Id;
            m.Name = level.PriceLevelName;
            m.Code = level.PriceLevelCode;
            m.Price = level.PriceLevelPrice;

            model.PriceLevels.Add(m);
        }

        return View(viewPath + "PriceLevelIndex.cshtml", model);
    }

    /// <summary>
    /// Lists every price list without paging, copying id, name, code and the IsDefault flag for the
    /// view.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult> PriceListIndex()
    {
        var model = new ListOfPriceListModel();
        // Load all Price Lists and create a an array for the view
        var priceLists = _priceListRepository.GetAll();
        foreach (Domain.PriceList list in priceLists)
        {
            var m = new PriceListModel();
            m.Id = list.Id;
            m.Name = list.PriceListName;
            m.Code = list.PriceListCode;
            m.IsDefault = list.IsDefault;

            model.PriceLists.Add(m);
        }

        return View(viewPath + "PriceListIndex.cshtml", model);

    }

    /// <summary>
    /// Shows the empty create form; the POST overload below does the insert.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Create()
    {
        var model = new PriceListModel();
        return View(viewPath + "PriceListCreate.cshtml", model);
    }

    [HttpGet]
    public async Task<IActionResult> CreatePriceLevel()
    {
        var model = new PriceLevelModel();
        return View(viewPath + "PriceLevelCreate.cshtml", model);
    }

    /// <summary>
    /// Builds the popup that edits one price-list price row and its per-level prices, with one row
    /// for each price level linked to that row's price list. Example: list 5 is linked to levels 1
    /// and 2, and price row 10 has a per-level price of 9.50 (mapping id 30) for level 1 only; the
    /// model gets {Id 30, Price 9.50, PriceLevelId 1} and {Id 0, Price 0, PriceLevelId 2}. An
    /// unknown id redirects to "Index".
    /// </summary>
    public virtual async Task<IActionResult> PriceLevelPriceEditPopup(int id)
    {
        var priceListPrice = await _priceListPriceRepository.GetByIdAsync(id);
        if (priceListPrice == null)
            return RedirectToAction("Index");

        // The product may be missing; then Name stays unset and the rest of the popup is still
        // filled in.
        var product = await _productRepository.GetByIdAsync(priceListPrice.ProductId);

        var model = new PriceListPricePriceLevelPriceEditModel();
        model.Id = priceListPrice.Id;
        model.PriceListId = priceListPrice.PriceListId;
        if (product != null)
            model.Name = product.Name + " (" + product.Sku + ")";
        model.Price = priceListPrice.Price;
        //fill in model values from the entity
        var priceMappings = await _priceLevelPriceListPriceMappingRepository.Table.Where(mapping => mapping.PriceListPriceId == priceListPrice.Id).ToListAsync();
        // Selects the levels linked to the row's price list through the level-to-list mapping; a
        // per-level price whose level is not linked to the list is not shown.
        var priceLevels = _priceLevelRepository.Table.Where(pl => _priceLevelPriceListMappingRepository.Table.Any(mapping => mapping.PriceListId == priceListPrice.PriceListId && mapping.PriceLevelId == pl.Id)).ToList();

        foreach (var item in priceLevels)
        {
            // Every item in priceMappings already has this PriceListPriceId, so the match is
            // decided by PriceLevelId alone.
            var priceinPriceLevel = priceMappings.FirstOrDefault(plp => plp.PriceLevelId == item.Id && plp.PriceListPriceId == priceListPrice.Id);
            var detail = new PriceLevelPriceListDetailModel();
            if (priceinPriceLevel != null)
            {
                detail.Id = priceinPriceLevel.Id;
                detail.Price = priceinPriceLevel.Price;
            }
            else
            {
                // Id 0 marks a level with no stored per-level price yet; the POST overload inserts
                // a new mapping for such rows instead of updating one.
                detail.Id = 0;
                detail.Price = 0;
            }
            //fill in additional values (not existing in the entity)
            detail.Name = item.PriceLevelName + " (" + item.PriceLevelCode + ")";
            detail.PriceLevelId = item.Id;
            model.PriceLevelPrices.Add(detail);
        }

        return View(viewPath + "PriceLevelPriceEditPopup.cshtml", model);
    }

    /// <summary>
    /// Saves the row price and every per-level price posted from the popup.
    /// ParameterBasedOnFormName sets continueEditing to true when the form was submitted with the
    /// "save-continue" button.
    /// </summary>
    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    public virtual async Task<IActionResult> PriceLevelPriceEditPopup(PriceListPricePriceLevelPriceEditModel model, bool continueEditing)
    {
        if (!ModelState.IsValid)
            return View(viewPath + "PriceLevelPriceEditPopup.cshtml", model);

        // The row is looked up by the posted Id and updated in place, and a null Price is stored
        // as 0.
        var priceListPrice = await _priceListPriceRepository.GetByIdAsync(model.Id);

        priceListPrice.Price = (model.Price != null) ? (decimal)model.Price : 0;

        await _priceListPriceRepository.UpdateAsync(priceListPrice);

        // Rows posted with Id 0 become new mappings tied to this price row and their level; the
        // others are loaded by their mapping id and updated. A null price becomes 0 in both cases.
        foreach (var item in model.PriceLevelPrices)
        {
            //check if the price exists, if not, create it
            if (item.Id == 0)
            {
                var priceInPriceLevel = new PriceLevelPriceListPriceMapping();
                priceInPriceLevel.Price = item.Price != null ? (decimal)item.Price : 0;
                // The new mapping points at model.Id, the price-list price row edited in this
                // popup, not at the price list.
                priceInPriceLevel.PriceListPriceId = model.Id;
                priceInPriceLevel.PriceLevelId = item.PriceLevelId;

                await _priceLevelPriceListPriceMappingRepository.InsertAsync(priceInPriceLevel);
            }
            else
            {
                var priceInPriceLevel = await _priceLevelPriceListPriceMappingRepository.GetByIdAsync(item.Id);
                priceInPriceLevel.Price = item.Price != null ? (decimal)item.Price : 0;

                await _priceLevelPriceListPriceMappingRepository.UpdateAsync(priceInPriceLevel);

            }
        }

        // Redirecting back to the GET action reloads the rows, so newly inserted mappings come
        // back with real ids and the next save updates them instead of inserting them again; btnId
        // and formId pass through the query string.
        if (continueEditing)
        {
            //selected tab
            var btnId = Request.Query["btnId"].ToString();
            var formId = Request.Query["formId"].ToString();
            return RedirectToAction("PriceLevelPriceEditPopup", new
            {
                id = model.Id,
                btnId = btnId,
                formId = formId
            });
        }

        //a response is not allowed here
        //that's why returning just empty view
        //enable "btnRefreshPriceList" button
        ViewBag.RefreshPage = true;
        // After a plain save the popup gets an empty model; RefreshPage tells the view to trigger
        // the opener's refresh button.
        var newModel = new PriceListPricePriceLevelPriceEditModel();
        return View(viewPath + "PriceLevelPriceEditPopup.cshtml", newModel);
    }

    /// <summary>
    /// Makes one price list the default: every list has IsDefault cleared and saved first, then the
    /// chosen list is set and saved last, so its true value is the final write. Create and Edit
    /// copy IsDefault from the form without touching other lists, so only this action clears the
    /// flag on the others.
    /// </summary>
    public virtual async Task<IActionResult> PriceListSetDefault(int id)
    {
        // A non-positive id returns 404, while a positive id that matches no list simply redirects
        // to "Index" with nothing changed.
        if (id <= 0)
            return NotFound();

        var priceList = await _priceListRepository.GetByIdAsync(id);
        if (priceList != null)
        {
            // Loads every price list and saves each one separately, the target list included, so
            // the number of writes grows with the number of lists.
            var priceLists = _priceListRepository.GetAll();
            foreach (var item in priceLists)
            {
                item.IsDefault = false;
                await _priceListRepository.UpdateAsync(item);
            }

            priceList.IsDefault = true;
            _priceListRepository.Update(priceList);
        }
        return RedirectToAction("Index");
    }

    /// <summary>
    /// Opens the popup for assigning price lists to a customer; the customer id is only checked to
    /// be positive and is carried into the search model that the grid posts back.
    /// </summary>
    public virtual async Task<IActionResult> PriceListCustomerAddPopup(int customerId)
    {
        if (customerId <= 0)
            return NotFound();
        var model = new PriceListSearchModel() { CustomerId = customerId };

        return View(viewPath + "CustomerAddPriceListPopup.cshtml", model);
    }
    /// <summary>
    /// Opens the popup for assigning price levels to a customer, with the same positive-id check as
    /// the price-list popup.
    /// </summary>
    public virtual async Task<IActionResult> PriceLevelCustomerAddPopup(int customerId)
    {
        if (customerId <= 0)
            return NotFound();
        var model = new PriceLevelSearchModel() { CustomerId = customerId };

        return View(viewPath + "CustomerAddPriceLevelPopup.cshtml", model);
    }
    /// <summary>
    /// Opens the popup for linking price levels to a price list; SetGridPageSize fills in the
    /// grid's paging values on the search model before rendering.
    /// </summary>
    public virtual async Task<IActionResult> PriceLevelPriceListAddPopup(int priceListId)
    {
        if (priceListId <= 0)
            return NotFound();
        var model = new PriceLevelPriceListSearchModel() { PriceListId = priceListId };
        model.SetGridPageSize();

        return View(viewPath + "AddPriceLevelToPriceListPopup.cshtml", model);
    }

    /// <summary>
    /// Links each selected price level to the price list. FormValueRequired("save") picks this
    /// overload only when the form carries a "save" value. Ids that match no level are dropped by
    /// the lookup, and pairs already linked are skipped. Example: levels 3 and 4 are selected and 3
    /// is already linked, so only one mapping (list, level 4, Order 0) is inserted.
    /// </summary>
    [HttpPost]
    [FormValueRequired("save")]
    public virtual async Task<IActionResult> PriceLevelPriceListAddPopup(SelectedPriceLevelPriceListModel model)
    {
        // ToArray is called on SelectedPriceLevelIds directly, so the posted model has to carry a
        // list, even an empty one.
        var selectedPriceLevels = await _priceLevelRepository.GetByIdsAsync(model.SelectedPriceLevelIds.ToArray());
        if (selectedPriceLevels.Any())
        {
            foreach (var priceLevel in selectedPriceLevels)
            {
                // The duplicate check runs against the database once per level before each insert.
                if (await _priceLevelPriceListMappingRepository.Table.AnyAsync
                        (mapping => mapping.PriceListId == model.PriceListId && mapping.PriceLevelId == priceLevel.Id))
                    continue;

                var priceLevelPriceList = new PriceLevelPriceListMapping
                {
                    PriceListId = model.PriceListId,
                    PriceLevelId = priceLevel.Id,
                    Order = 0
                };

                await _priceLevelPriceListMappingRepository.InsertAsync(priceLevelPriceList);

            }

            // The success message appears whenever at least one selected level was found, even if
            // every one was skipped as already linked.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceLevelAddedToPriceList"));
        }
        //a response is not allowed here
        //that's why returning just empty view
        //enable "btnRefreshPriceList" button
        ViewBag.RefreshPage = true;

        var newModel = new PriceLevelPriceListSearchModel() { PriceListId = model.PriceListId };

        return View(viewPath + "AddPriceLevelToPriceListPopup.cshtml", newModel);
    }

    /// <summary>
    /// Links each selected price level to the customer with Order 0, skipping levels already linked
    /// to that customer, then returns a fresh popup model with RefreshPage set.
    /// </summary>
    [HttpPost]
    [FormValueRequired("save")]
    public async Task<IActionResult> PriceLevelCustomerAddPopup(CustomerPriceLevelSelectedPriceLevelModel model)
    {
        var selectedPriceLevels = await _priceLevelRepository.GetByIdsAsync(model.SelectedPriceLevelIds.ToArray());
        if (selectedPriceLevels.Any())
        {
            foreach (var priceLevel in selectedPriceLevels)
            {
                if (await _priceLevelCustomerMappingRepository.Table.AnyAsync
                        (mapping => mapping.CustomerId == model.CustomerId && mapping.PriceLevelId == priceLevel.Id))
                    continue;

                var priceLevelCustomer = new PriceLevelCustomerMapping
                {
                    CustomerId = model.CustomerId,
                    PriceLevelId = priceLevel.Id,
                    Order = 0
                };

                await _priceLevelCustomerMappingRepository.InsertAsync(priceLevelCustomer);

            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceLevelAddedToCustomer"));
        }
        //a response is not allowed here
        //that's why returning just empty view
        //enable "btnRefreshPriceList" button
        ViewBag.RefreshPage = true;

        var newModel = new PriceLevelSearchModel() { CustomerId = model.CustomerId };

        return View(viewPath + "CustomerAddPriceLevelPopup.cshtml", newModel);
    }

    /// <summary>
    /// Links each selected price list to the customer with Order 0, skipping lists already linked
    /// to that customer; it works the same way as the price-level version above.
    /// </summary>
    [HttpPost]
    [FormValueRequired("save")]

    public async Task<IActionResult> PriceListCustomerAddPopup(CustomerPriceListSelectedPriceListModel model)
    {
        var selectedPriceLists = await _priceListRepository.GetByIdsAsync(model.SelectedPriceListIds.ToArray());
        if (selectedPriceLists.Any())
        {
            foreach (var priceList in selectedPriceLists)
            {
                if (await _priceListCustomerMappingRepository.Table.AnyAsync
                        (mapping => mapping.CustomerId == model.CustomerId && mapping.PriceListId == priceList.Id))
                    continue;

                var priceListCustomer = new PriceListCustomerMapping
                {
                    CustomerId = model.CustomerId,
                    PriceListId = priceList.Id,
                    Order = 0
                };

                await _priceListCustomerMappingRepository.InsertAsync(priceListCustomer);

            }

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceListAddedToCustomer"));
        }
        //a response is not allowed here
        //that's why returning just empty view
        //enable "btnRefreshPriceList" button
        ViewBag.RefreshPage = true;

        var newModel = new PriceListSearchModel()
        {
            CustomerId = model.CustomerId
        };

        return View(viewPath + "CustomerAddPriceListPopup.cshtml", newModel);
    }

    /// <summary>
    /// Creates a price level from the form. The flag parameter is bound by ParameterBasedOnFormName
    /// under the exact name given in the attribute, so that name and the parameter name have to
    /// stay identical.
    /// </summary>
    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "contineEditin")]
    public async Task<IActionResult> CreatePriceLevel(PriceLevelModel model, bool contineEditin)
    {
        // On a validation error the form is shown again with the posted values and an error
        // notification.
        if (!ModelState.IsValid)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.ValidatonError"));
            return View(viewPath + "PriceLevelCreate.cshtml", model);
        }

        var newPriceLevel = new PriceLevel();
        newPriceLevel.PriceLevelName = model.Name;
        newPriceLevel.PriceLevelCode = model.Code;
        newPriceLevel.PriceLevelPrice = model.Price;

        // The redirect below reads newPriceLevel.Id, so it relies on InsertAsync filling in the
        // generated key on the entity.
        await _priceLevelRepository.InsertAsync(newPriceLevel);

        // This success message is a fixed English text, while the other actions read theirs from
        // localized resources.
        _notificationService.SuccessNotification("Price Level created");

        if (contineEditin)
        {
            // "Save and continue" opens the details action with the new id; a plain save returns
            // to the level list.
            return RedirectToAction("PriceLevelDetails", new { id = newPriceLevel.Id });
        }
        return RedirectToAction("PriceLevelIndex");
    }

    /// <summary>
    /// Creates a price list from the form, including the IsDefault flag exactly as posted, and then
    /// either opens its details or returns to "Index".
    /// </summary>
    [HttpPost]
    [ParameterBasedOnFormName("save-continue", "continueEditing")]
    public async Task<IActionResult> Create(PriceListModel model, bool continueEditing)
    {
        if (!ModelState.IsValid)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.ValidatonError"));
            return View(viewPath + "PriceListCreate.cshtml", model);
        }

        var newPriceList = new Domain.PriceList();
        newPriceList.PriceListName = model.Name;
        newPriceList.PriceListCode = model.Code;
        newPriceList.IsDefault = model.IsDefault;

        await _priceListRepository.InsertAsync(newPriceList);

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.Created"));

        if (continueEditing)
        {
            return RedirectToAction("PriceListDetails", new { id = newPriceList.Id });
        }
        return RedirectToAction("Index");
    }
    /// <summary>
    /// Updates name, code and IsDefault of an existing price list. An invalid model redirects
    /// instead of re-rendering, so the posted values are lost and only the error notification
    /// remains.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Edit(PriceListModel model)
    {
        if (!ModelState.IsValid)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.ValidatonError"));
            return RedirectToAction("Index");

        }

        // An unknown id falls through to the not-found notification below, and both paths end at
        // "Index".
        var priceList = await _priceListRepository.GetByIdAsync(model.Id);
        if (priceList != null)
        {
            priceList.PriceListName = model.Name;
            priceList.PriceListCode = model.Code;
            priceList.IsDefault = model.IsDefault;
            await _priceListRepository.UpdateAsync(priceList);

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));

            return RedirectToAction("Index");
        }

        // No price List found with the specified id
        _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceListNotFound"));
        return RedirectToAction("Index");
    }

    /// <summary>
    /// Updates name, code and price of a price level, with the same redirect-based handling of
    /// invalid models and unknown ids as the price-list Edit.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> EditPriceLevel(PriceLevelModel model)
    {
        if (!ModelState.IsValid)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.ValidatonError"));
            return RedirectToAction("PriceLevelIndex");
        }

        var priceLevel = await _priceLevelRepository.GetByIdAsync(model.Id);
        if (priceLevel != null)
        {
            priceLevel.PriceLevelName = model.Name;
            priceLevel.PriceLevelCode = model.Code;
            priceLevel.PriceLevelPrice = model.Price;

            await _priceLevelRepository.UpdateAsync(priceLevel);

            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));

            return RedirectToAction("PriceLevelIndex");
        }

        // No price level found with the specified id
        _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceLevelNotFound"));
        return RedirectToAction("PriceLevelIndex");
    }
    /// <summary>
    /// Inline grid edit of the Order value on a level-to-list mapping. It answers JSON with Result
    /// false when the mapping is missing or the save throws, and true otherwise; a notification is
    /// queued in every case.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> PriceLevelPriceListUpdate(int id, int order)
    {
        var priceLevelMapping = await _priceLevelPriceListMappingRepository.GetByIdAsync(id);

        if (priceLevelMapping == null)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceLevelNotFound"));
            return Json(new { Result = false });
        }

        // Order is stored exactly as posted, with no range check and no renumbering of the other
        // mappings.
        priceLevelMapping.Order = order;
        try
        {
            await _priceLevelPriceListMappingRepository.UpdateAsync(priceLevelMapping);
        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("Error during Price Level Price List update", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));
        return Json(new { Result = true });


    }
    /// <summary>
    /// Inline grid edit of a single product price in a price list; the posted decimal replaces the
    /// stored price, and the result is reported as JSON.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ProductPriceListPriceUpdate(int id, decimal price)
    {
        var priceListPrice = await _priceListPriceRepository.GetByIdAsync(id);

        if (priceListPrice == null)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceListNotFound"));
            return Json(new { Result = false });
        }
        priceListPrice.Price = price;
        try
        {
            await _priceListPriceRepository.UpdateAsync(priceListPrice);
        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("Error during Price update", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));
        return Json(new { Result = true });


    }

    /// <summary>
    /// Deletes one price-list price row and every per-level price attached to it. Both are
    /// predicate deletes, so an id that matches nothing removes no rows and the action still
    /// answers Result true.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ProductPriceListPriceDelete(int id)
    {
        try
        {
            await _priceListPriceRepository.DeleteAsync(m => m.Id == id);
            await _priceLevelPriceListPriceMappingRepository.DeleteAsync(m => m.PriceListPriceId == id);

        }
        catch (Exception exc)
        {
            await _logger.ErrorAsync("Price of PriceList not deleted", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"));

            return Json(new { Result = false });
        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.Deleted"));
        return Json(new { Result = true });
    }

    /// <summary>
    /// Deletes a price level together with its customer links, its per-level prices and its links
    /// to price lists, and then the level itself. Success redirects to the level list, while an
    /// exception answers JSON Result false.
    /// </summary>
    public async Task<IActionResult> PriceLevelDelete(int id)
    {
        if (id <= 0)
            return RedirectToAction("PriceLevelIndex");

        try
        {
            await _priceLevelCustomerMappingRepository.DeleteAsync(m => m.PriceLevelId == id);
            await _priceLevelPriceListPriceMappingRepository.DeleteAsync(m => m.PriceLevelId == id);

            await _priceLevelPriceListMappingRepository.DeleteAsync(m => m.PriceLevelId == id);

            await _priceLevelRepository.DeleteAsync(p => p.Id == id);
            return RedirectToAction("PriceLevelIndex");
        }
        catch (Exception exc)
        {
            await _logger.ErrorAsync("PriceLevel not deleted", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"));

            return Json(new { Result = false });
        }
    }

    /// <summary>
    /// Deletes a price list and everything hanging off it. The per-level prices are found through
    /// the list's price rows, so the price rows are loaded first and deleted only after those
    /// per-level prices are gone. Customer links, the price rows, the level links and finally the
    /// list header follow.
    /// </summary>
    public async Task<IActionResult> PriceListDelete(int id)
    {
        if (id <= 0)
            return RedirectToAction("Index");

        try
        {
            // Loads the list's price rows into memory; their ids select the per-level prices to
            // remove on the next line.
            var priceListPrices = await _priceListPriceRepository.GetAllAsync(query => query.Where(plp => plp.PriceListId == id));
            // Matches per-level prices whose PriceListPriceId belongs to one of the rows loaded on
            // the previous line.
            await _priceLevelPriceListPriceMappingRepository.DeleteAsync(plp => priceListPrices.Any(p => p.Id == plp.PriceListPriceId));

            await _priceListCustomerMappingRepository.DeleteAsync(m => m.PriceListId == id);            

            await _priceListPriceRepository.DeleteAsync(p => p.PriceListId == id);
            await _priceLevelPriceListMappingRepository.DeleteAsync(m => m.PriceListId == id);            

            await _priceListRepository.DeleteAsync(p => p.Id == id);
            return RedirectToAction("Index");
        }
        catch (Exception exc)
        {
            await _logger.ErrorAsync("PriceList not deleted", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"));

            return Json(new { Result = false });
        }
    }

    /// <summary>
    /// Shows the detail page of one price list, whose price grid is filled separately by
    /// ProductPriceListPriceList. A non-positive id renders the page with an empty search model.
    /// </summary>
    public async Task<IActionResult> PriceListDetails(int id)
    {
        if (id <= 0)
            return View(viewPath + "PriceListDetail.cshtml", new PriceSearchModel());

        var model = new PriceSearchModel();
        var priceList = await _priceListRepository.GetByIdAsync(id);
        model.PriceListId = priceList.Id;
        model.PriceListIsDefault = priceList.IsDefault;
        model.PriceListCode = priceList.PriceListCode;
        // A null name is shown as an empty string; the code is copied as it is.
        model.PriceListName = priceList.PriceListName == null ? "" : priceList.PriceListName;
        model.SetGridPageSize();
        return View(viewPath + "PriceListDetail.cshtml", model);
    }
    /// <summary>
    /// Looks the id up in the price-list repository and puts that entry's id and "Name (Code)" into
    /// the search model for the PriceLevelDetail view. A non-positive id renders the view named
    /// after the action with an empty model.
    /// </summary>
    public async Task<IActionResult> PriceLevelDetails(int id)
    {
        if (id <= 0)
            return View(new PriceSearchModel());

        var model = new PriceSearchModel();
        var priceList = await _priceListRepository.GetByIdAsync(id);
        model.PriceListId = priceList.Id;
        model.PriceListName = priceList.PriceListName + " (" + priceList.PriceListCode + ")";
        return View(viewPath + "PriceLevelDetail.cshtml", model);
    }
    /// <summary>
    /// A GET action that writes data: it adds a price row with price 0 for every catalog product
    /// that has no row in the price list yet. Example: products 1, 2 and 3 exist and the list
    /// already has a row for 2, so rows for 1 and 3 are inserted at price 0. Running it again adds
    /// nothing.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> AddAllProducts(int id)
    {
        // A non-positive id renders the view named after the action with an empty PriceListModel,
        // and nothing is inserted.
        if (id <= 0)
            return View(new PriceListModel());

        var model = new PriceSearchModel();

        try
        {
            // get all products in catalog
            var products = _productRepository.GetAll();

            // if no product found for PriceList, add it
            foreach (var product in products)
            {
                // For each product, the existing price rows are checked for this product and list;
                // a match means the product is skipped.
                if (_priceListPriceRepository.GetAll().Where(plp => plp.ProductId == product.Id && plp.PriceListId == id).FirstOrDefault() != null)
                {
                    // do not add a price
                    continue;
                }
                var priceListPrice = new Domain.PriceListPrice();
                priceListPrice.Price = 0;
                priceListPrice.PriceListId = id;
                priceListPrice.ProductId = product.Id;
                await _priceListPriceRepository.InsertAsync(priceListPrice);
            }

            // The model is filled only after the inserts, so the detail view shows the list
            // together with its new rows.
            var priceList = await _priceListRepository.GetByIdAsync(id);
            model.PriceListName = priceList.PriceListName;
            model.PriceListCode = priceList.PriceListCode;
            model.PriceListIsDefault = priceList.IsDefault;
            model.PriceListId = priceList.Id;
            model.SetGridPageSize();


        }
        catch (Exception exc)
        {
            // Any exception during the inserts or the lookup answers JSON Result false; rows
            // inserted before the exception stay in place.
            _logger.Error("Price not added to PriceList", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"));
            return Json(new { Result = false });

        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));
        // Renders the detail view directly instead of redirecting, so the browser address stays on
        // this GET action.
        return View(viewPath + "PriceListDetail.cshtml", model);


    }
    /// <summary>
    /// Adds one product price to a price list. It stops on validation errors or an unknown list. A
    /// product that already has a price in another list only raises a notification and is still
    /// inserted. ProductId arrives as a string and goes through int.Parse, so it has to hold a
    /// valid integer.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> AddPriceListPrice(PriceListPriceModel model)
    {
        if (!ModelState.IsValid)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.ValidatonError"));
            return View(model);
        }
        // The list's existence is checked before inserting so that a row is never written for a
        // list id that does not exist.
        if (await _priceListRepository.GetByIdAsync(model.PriceListId) == null)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.LoadError"));
            return View(model);
        }

        // look if there is any other product in any price list with the same ID and notify if true
        if (_priceListPriceRepository.GetAll().Where(plp => plp.PriceListId != model.PriceListId && plp.ProductId == int.Parse(model.ProductId)).FirstOrDefault() != null)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.PriceList.PriceInPriceListExists"));
        }

        // A product that already has a row in this same list is not checked here, so posting it
        // again adds a second row for the same list.
        var priceListPrice = new Domain.PriceListPrice();
        priceListPrice.Price = model.Price;
        priceListPrice.PriceListId = model.PriceListId;
        priceListPrice.ProductId = int.Parse(model.ProductId);
        try
        {
            await _priceListPriceRepository.InsertAsync(priceListPrice);
        }
        catch (Exception exc)
        {
            _logger.Error("Price not added to PriceList", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Error"));
            return Json(new { Result = false });

        }

        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));
        // After a successful insert the browser goes back to the list's detail page, where the
        // grid reloads with the new row.
        return RedirectToAction("PriceListDetails", new { id = model.PriceListId }); ;


    }

    /// <summary>
    /// Inline grid edit of the Order value on a customer-to-price-list link; it answers JSON Result
    /// false when the link is missing or the save throws.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> PriceListCustomerMappingUpdate(int id, int order)
    {
        var priceListCustomer = await _priceListCustomerMappingRepository.GetByIdAsync(id);

        if (priceListCustomer == null)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.NotFound"));
            return Json(new { Result = false });
        }

        priceListCustomer.Order = order;
        try
        {
            await _priceListCustomerMappingRepository.UpdateAsync(priceListCustomer);

        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("PriceList Consumer mapping not updated", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.UpdateError"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));
        return Json(new { Result = true });


    }
    /// <summary>
    /// Deletes one customer-to-price-list link by id. The lookup and the delete both sit inside the
    /// try, so an exception from either answers JSON Result false.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> PriceListCustomerMappingDelete(int id)
    {
        try
        {
            var priceListCustomer = await _priceListCustomerMappingRepository.GetByIdAsync(id);

            await _priceListCustomerMappingRepository.DeleteAsync(priceListCustomer);

        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("PriceList Consumer mapping not deleted", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.Deleted"));
        return Json(new { Result = true });


    }
    /// <summary>
    /// Deletes only the link between a price level and a price list. The per-level prices stored
    /// for that level stay in their table, and the edit popup stops showing them because it lists
    /// only linked levels.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> PriceLevePriceListMappingDelete(int id)
    {
        try
        {
            await _priceLevelPriceListMappingRepository.DeleteAsync(m => m.Id == id);

        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("PriceList PriceLevel mapping not deleted", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.Deleted"));
        return Json(new { Result = true });


    }


    /// <summary>
    /// Grid data source for the levels linked to a price list. Mappings are paged by PriceListId in
    /// database order, and each one is joined in memory to its level; mappings whose level no
    /// longer exists are dropped, so a page can hold fewer rows than the page size.
    /// </summary>
    public async Task<IActionResult> PriceLevelPriceListMappingList(PriceLevelPriceListSearchModel searchModel)
    {
        // Page 1 from the grid becomes page index 0 for the repository.
        var mappings = await _priceLevelPriceListMappingRepository.GetAllPagedAsync(query =>
        {
            query = query.Where(mapping => mapping.PriceListId == searchModel.PriceListId);
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        // PrepareToGridAsync takes the paged list for the totals and the callback for the row
        // models.
        var model = await new PriceLevelPriceListPagedListModel().PrepareToGridAsync(searchModel, mappings, () =>
        {
            //fill in model values from the entity
            var priceLevels = new List<PriceLevelPriceListDetailModel>();
            foreach (var item in mappings)
            {

                // Runs one level lookup per mapping row on the current page.
                var tmp = _priceLevelRepository.GetById(item.PriceLevelId);
                if (tmp != null)
                {
                    var priceLevel = new PriceLevelPriceListDetailModel
                    {
                        Id = item.Id,
                        Code = tmp.PriceLevelCode,
                        Name = tmp.PriceLevelName,
                        Order = item.Order
                    };
                    priceLevels.Add(priceLevel);
                }
            }
            return priceLevels.ToAsyncEnumerable();
        });
        return Json(model);

    }

    /// <summary>
    /// Grid data source for the price levels linked to a customer, paged by CustomerId and ordered
    /// by level id. Each row also carries the level's own price, and the row Id is the mapping id
    /// used by the update and delete endpoints.
    /// </summary>
    public async Task<IActionResult> PriceLevelCustomerMappingList(PriceLevelCustomerMappingSearchModel searchModel)
    {
        var mappings = await _priceLevelCustomerMappingRepository.GetAllPagedAsync(query =>
        {
            query = query.Where(mapping => mapping.CustomerId == searchModel.CustomerId);
            query = query.OrderBy(mapping => mapping.PriceLevelId);
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        var model = await new PriceLevelCustomerMappingPagedListModel().PrepareToGridAsync(searchModel, mappings, () =>
        {
            //fill in model values from the entity
            var priceLevels = new List<PriceLevelCustomerMappingModel>();
            foreach (var item in mappings)
            {

                // Mappings whose level no longer exists produce no grid row.
                var tmp = _priceLevelRepository.GetById(item.PriceLevelId);
                if (tmp != null)
                {
                    var priceLevel = new PriceLevelCustomerMappingModel
                    {
                        Id = item.Id,
                        Code = tmp.PriceLevelCode,
                        Price = tmp.PriceLevelPrice,
                        Name = tmp.PriceLevelName,
                        Order = item.Order
                    };
                    priceLevels.Add(priceLevel);
                }
            }
            return priceLevels.ToAsyncEnumerable();
        });
        
        // The grid model's nested search model gets its page-size values before the JSON is
        // returned.
        model.PriceLevelCustomerMappingSearchModel.SetGridPageSize();
        return Json(model);

    }


    /// <summary>
    /// Inline grid edit of the Order value on a customer-to-price-level link; it answers JSON
    /// Result false when the link is missing or the save throws.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> PriceLevelCustomerMappingUpdate(int id, int order)
    {
        var priceLevelCustomer = await _priceLevelCustomerMappingRepository.GetByIdAsync(id);

        if (priceLevelCustomer == null)
        {
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.NotFound"));
            return Json(new { Result = false });
        }

        priceLevelCustomer.Order = order;
        try
        {
            await _priceLevelCustomerMappingRepository.UpdateAsync(priceLevelCustomer);

        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("PriceList Consumer mapping not updated", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.UpdateError"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Common.Alert.Save.Ok"));
        return Json(new { Result = true });


    }
    /// <summary>
    /// Deletes one customer-to-price-level link by id; an exception from the lookup or the delete
    /// answers JSON Result false.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> PriceLevelCustomerMappingDelete(int id)
    {
        try
        {
            var priceLevelCustomer = await _priceLevelCustomerMappingRepository.GetByIdAsync(id);

            await _priceLevelCustomerMappingRepository.DeleteAsync(priceLevelCustomer);

        }
        catch (Exception exc)
        {
            //log full exception, display data save notification as for the business logic, true is deleted already
            await _logger.ErrorAsync("PriceList Consumer mapping not deleted", exc);
            _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Common.DeleteError"));
            return Json(new { Result = false });

        }
        _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Plugins.Misc.PriceList.Deleted"));
        return Json(new { Result = true });


    }



    /// <summary>
    /// Grid data source for the price lists linked to a customer, paged by CustomerId and ordered
    /// by list id. Each mapping is joined in memory to its list, and mappings whose list no longer
    /// exists are dropped.
    /// </summary>
    public async Task<IActionResult> PriceListCustomerMappingList(PriceListCustomerMappingSearchModel searchModel)
    {
        var mappings = await _priceListCustomerMappingRepository.GetAllPagedAsync(query =>
        {
            query = query.Where(mapping => mapping.CustomerId == searchModel.CustomerId);
            query = query.OrderBy(mapping => mapping.PriceListId);
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        var model = await new PriceListCustomerMappingPagedListModel().PrepareToGridAsync(searchModel, mappings, () =>
        {
            //fill in model values from the entity
            var priceLists = new List<PriceListCustomerMappingModel>();
            foreach (var item in mappings)
            {
                var tmp = _priceListRepository.GetById(item.PriceListId);
                if (tmp != null)
                {
                    var priceList = new PriceListCustomerMappingModel
                    {
                        Id = item.Id,
                        Code = tmp.PriceListCode,
                        Name = tmp.PriceListName,
                        Order = item.Order
                    };
                    priceLists.Add(priceList);
                }
            }
            return priceLists.ToAsyncEnumerable();
        });
        model.PriceListCustomerMappingSearchModel.SetGridPageSize();
        return Json(model);

    }





    /// <summary>
    /// Grid data source for the customer's add-price-level popup. It lists all price levels,
    /// filtered by name and code substrings and ordered by name, without excluding levels the
    /// customer already has.
    /// </summary>
    public async Task<IActionResult> ConsumerPriceLevelAddPopupList(PriceLevelSearchModel searchModel)
    {
        //Get Pricelevles to create a list to add it to a customer
        var priceLevels = await _priceLevelRepository.GetAllPagedAsync(query =>
        {
            // An empty or null filter adds no condition; when both are given, a level has to match
            // both.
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


            query = query.OrderBy(p => p.PriceLevelName);
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);
        var model = await new PriceLevelPagedListModel().PrepareToGridAsync(searchModel, priceLevels, () =>
        {
            //fill in model values from the entity
            var gridModel = new List<PriceLevelModel>();
            foreach (var item in priceLevels)
            {
                var priceListModel = new PriceLevelModel();
                priceListModel.Id = item.Id;
                priceListModel.Name = item.PriceLevelName;
                priceListModel.Code = item.PriceLevelCode;

                gridModel.Add(priceListModel);
            }
            return gridModel.ToAsyncEnumerable();
        });

        return Json(model);

    }

    /// <summary>
    /// Grid data source for the customer's add-price-list popup. It filters by name and code
    /// substrings when given, orders by name, and includes the IsDefault flag in each row.
    /// </summary>
    public async Task<IActionResult> ConsumerPriceListAddPopupList(PriceListSearchModel searchModel)
    {
        //Get Pricelists to create a list to add it to a customer
        var priceLists = await _priceListRepository.GetAllPagedAsync(query =>
        {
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


            query = query.OrderBy(p => p.PriceListName);
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);
        var model = await new PriceListPagedListModel().PrepareToGridAsync(searchModel, priceLists, () =>
        {
            //fill in model values from the entity
            var gridModel = new List<PriceListModel>();
            foreach (var item in priceLists)
            {
                var priceListModel = new PriceListModel();
                priceListModel.Id = item.Id;
                priceListModel.Name = item.PriceListName;
                priceListModel.Code = item.PriceListCode;
                priceListModel.IsDefault = item.IsDefault;
                gridModel.Add(priceListModel);
            }
            return gridModel.ToAsyncEnumerable();
        });

        return Json(model);

    }

    /// <summary>
    /// Grid data source for the popup that links levels to a price list. It uses the same name and
    /// code filters and the same ordering as the customer popup and does not hide levels that are
    /// already linked.
    /// </summary>
    public async Task<IActionResult> PriceLevelPriceListAddPopupList(PriceLevelPriceListSearchModel searchModel)
    {
        //Get Pricelevles to create a list to add it to a Pricelist
        var priceLevels = await _priceLevelRepository.GetAllPagedAsync(query =>
        {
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


            query = query.OrderBy(p => p.PriceLevelName);
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);
        var model = await new PriceLevelPagedListModel().PrepareToGridAsync(searchModel, priceLevels, () =>
        {
            //fill in model values from the entity
            var gridModel = new List<PriceLevelModel>();
            foreach (var item in priceLevels)
            {
                var priceListModel = new PriceLevelModel();
                priceListModel.Id = item.Id;
                priceListModel.Name = item.PriceLevelName;
                priceListModel.Code = item.PriceLevelCode;
                gridModel.Add(priceListModel);
            }
            return gridModel.ToAsyncEnumerable();
        });

        return Json(model);

    }


    /// <summary>
    /// Grid data source for the prices of one price list. Products are first searched by the name
    /// keyword, and when a keyword is given only price rows whose product is among the results are
    /// paged. Example: "chair" finds products 4 and 9, so only this list's rows for products 4 and
    /// 9 appear.
    /// </summary>
    public async Task<IActionResult> ProductPriceListPriceList(PriceSearchModel searchModel)
    {



        // The product search runs even when the keyword is empty, but its result is used only when
        // a keyword is present.
        var products = await _productService.SearchProductsAsync(
            keywords: searchModel.SearchProductName);

        var productIds = products.Select(p => p.Id).ToList();

        var prices = await _priceListPriceRepository.GetAllPagedAsync(query =>
        {
            query = query.Where(p => p.PriceListId == searchModel.PriceListId);
            if (!string.IsNullOrEmpty(searchModel.SearchProductName))
                query = query.Where(p => productIds.Contains(p.ProductId));
            return query;
        }, pageIndex: searchModel.Page - 1, pageSize: searchModel.PageSize);

        var model = await new PriceOfPriceListListModel().PrepareToGridAsync(searchModel, prices, () =>
        {
            //fill in model values from the entity
            var pricesModelList = new List<PriceListPriceModel>();
            foreach (var item in prices)
            {
                var pricesModel = new PriceListPriceModel();
                pricesModel.Id = item.Id;
                pricesModel.Price = item.Price;
                // Each row loads its product by id to build the "Name (Sku)" label shown in the
                // grid.
                var product = _productRepository.GetById(item.ProductId);
                // ProductId is carried as a string in the row model, the same form
                // AddPriceListPrice parses back with int.Parse.
                pricesModel.ProductId = item.ProductId.ToString();
                pricesModel.ProductName = product.Name + " (" + product.Sku + ")";
                

                pricesModelList.Add(pricesModel);
            }
            return pricesModelList.ToAsyncEnumerable();
        });

        return Json(model);

    }

    #endregion

}
