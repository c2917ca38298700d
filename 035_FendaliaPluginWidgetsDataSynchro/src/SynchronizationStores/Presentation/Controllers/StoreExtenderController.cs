/*
 * Handles the admin form post that links one StoreExtender record to a shop store. It loads the
 * store by the posted id and finds the extender whose ExternalID equals the chosen value. It then
 * sets NOPCStoreID to zero on every other extender that pointed at that store, assigns the store
 * to the chosen one, and returns to the store edit page. The clearing runs before the assignment
 * so that afterwards only the chosen extender refers to that store.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Controllers;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core.Domain.Stores;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Presentation.Controllers
{
    /// <summary>
    /// Only admin users with a valid antiforgery token reach this action, which is routed in the
    /// admin area.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    public class StoreExtenderController : BasePluginController
    {
        private readonly IStoreService _storeService;
        // localizationService je nutný pro překlady ve view
        // uložení translite textu do displayname u modelu
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        // repository na StoreExtender
        private readonly IRepository<StoreExtender> _storeExtenderRepository;
        private readonly ILogger _logger;

        public StoreExtenderController(
            IStoreService storeService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IRepository<StoreExtender> storeExtenderRepository,
            ILogger logger)
        {
            _storeService = storeService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _storeExtenderRepository = storeExtenderRepository;
            _logger = logger;
        }

        [HttpPost]
        public async Task<IActionResult> ConnectStoreExtenderToStore(ChooseStoreExtenderModel model)
        {
            // On invalid input, nothing is changed and the form view is shown again with a
            // localized error.
            if (!ModelState.IsValid)
            {
                _notificationService.ErrorNotification(await _localizationService.GetResourceAsync("Plugins.Fendalia.Plugin.Widgets.DataSynchronization.PriceList.ValidatonError"), true);
                return View(model);
            }
            // ziskame editovany store (jeho id posila formular)
            var store = await _storeService.GetStoreByIdAsync(model.StoreId);

            // a nalezneme odpovidajici storeExtend z modelu (vybrany v dropdownu v zobrazeneem front endu)
            // model.SelectedStoreExtenderId = je to externalId u StoreExtendera
            var selectedExtender = _storeExtenderRepository
                .GetAll()
                .FirstOrDefault(se => se.ExternalID == model.SelectedStoreExtenderId);

            // If no extender has the posted ExternalID, no record changes and the user goes back
            // to the store edit page with an error.
            if (selectedExtender == null)
            {
                _notificationService.ErrorNotification("Vybraný store extender nebyl nalezen.", true);
                return RedirectToAction("Edit", "Store", new { id = store.Id });
            }

            // zkontrolujeme jestli NEBYL před tím náhodou někam připojen, až byl pak ga zresetujeme
            foreach (var otherExtender in _storeExtenderRepository.GetAll().Where(se => se.NOPCStoreID == store.Id).ToList())
            {
                // just to be shure:)
                if (otherExtender.Id != selectedExtender.Id)
                {
                    // Zero marks an extender as linked to no store. If the chosen extender already
                    // belonged here, it is skipped and keeps its link through the assignment
                    // below.
                    otherExtender.NOPCStoreID = 0;
                    _storeExtenderRepository.Update(otherExtender, true);
                }
            }

            // If the chosen extender was linked to another store, it is moved here and that store
            // is left without an extender.
            selectedExtender.NOPCStoreID = store.Id;
            _storeExtenderRepository.Update(selectedExtender, true);

            // Both the success path and the not-found path end on the same store edit page.
            return RedirectToAction("Edit", "Store", new { id = store.Id });
        }
    }
}
