using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Stores;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;
using System.Linq;
using Nop.Core.Domain.Stores;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Presentation.ViewComponents
{
    public class StoreExtenderViewComponent : NopViewComponent
    {
        private readonly IRepository<StoreExtender> _storeExtenders;
        private readonly IStoreService _storeService;

        public StoreExtenderViewComponent(
            IRepository<StoreExtender> storeExtenders,
            IStoreService storeService)
        {
            _storeExtenders = storeExtenders;
            _storeService = storeService;
        }

        /// <summary>
        /// Loads every StoreExtender row, so the picker lists all external stores, including ones
        /// already linked to another shop.
        /// </summary>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            var model = new ChooseStoreExtenderModel();

            // 1) Načteme všechny StoreExtender z DB
            var allStoreExtenders = _storeExtenders.Table.ToList();

            // 2) Naplníme nam v ChooseStoreExtenderModel
            model.StoreExtenders = allStoreExtenders
                .Select(se => new StoreExtenderDropdownItemModel
                {
                    Text = se.ExternalID,
                    ExternalID = se.ExternalID,
                    DefaultPriceListID = se.DefaultPriceListID?.ToString(),
                    DefaultPaymentID = se.DefaultPaymentID?.ToString(),
                    DefaultShippmentID = se.DefaultShippmentID?.ToString(),
                })
                .ToList();

            // 3) Zjistíme editovaný NopCommerce store (additionalData je model editované stránky)
            var editedStore = await _storeService.GetStoreByIdAsync((int)((dynamic)additionalData).Id);
            // The edited store may be null; then nothing is preselected and the picker shows only
            // the list.
            if (editedStore != null)
            {
                model.StoreId = editedStore.Id;
                // najdi StoreExtender, ktery patri k naši NOP store
                var existingExtend = allStoreExtenders
                    .FirstOrDefault(se => se.NOPCStoreID == editedStore.Id);

                // Only the first extender whose NOPCStoreID matches is used; the controller keeps
                // at most one linked per shop.
                if (existingExtend != null)
                {
                    // Nastavíme model.SelectedStoreExtenderId aby se v selectu proti
                    // ExtrenalID, ktere se sloučilo k store, zobrazila jeho moznost
                    model.SelectedStoreExtenderId = existingExtend.ExternalID;
                    // The selected value is ExternalID, not the row Id, because the controller
                    // looks the extender up by ExternalID.
                    model.ExternalID = existingExtend.ExternalID;
                    model.DefaultPriceListID = existingExtend.DefaultPriceListID?.ToString();
                    model.DefaultPaymentID = existingExtend.DefaultPaymentID?.ToString();
                    model.DefaultShippmentID = existingExtend.DefaultShippmentID?.ToString();
                }
            }

            // 4) Vracíme PartialView, která může v JS submitnout do controlleru
            return View(
                "~/Plugins/Fendalia.Plugin.Widgets.DataSynchronization/SynchronizationStores/" +
                "Presentation/Views/StoreDetailViewComponentExtension.cshtml",
                model
            );
        }
    }
}
