/*
 * Serves the admin pages that list carrier shipments and run bulk actions on the selected rows.
 * List takes the search filter, loads a page of shipments, fetches the latest tracking event for
 * each one and builds a paged view model. The three bulk POST actions clean up the posted ids and
 * pass them to abstract hooks that each carrier's subclass implements. After acting, they redirect
 * to List with the incoming query string, so the grid's filters and paging carry over.
 */
using Fendalia.Nop.Shipping.Core.Domain;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Nop.Shipping.Controllers
{
    /// <summary>
    /// Subclasses supply the carrier-specific label, pickup and cancel logic and can override the
    /// view path, page title and plugin system name.
    /// </summary>
    public abstract class BaseCarrierShipmentAdminController<TShipment, TEvent> : BaseAdminController
        where TShipment : BaseCarrierShipment
        where TEvent : BaseShipmentEvent
    {
        protected readonly IBulkOperationsWithCarrierShipmentsService<TShipment> _shipmentService;
        protected readonly ICarrierShipmentEventService<TEvent> _eventService;

        /// <summary>
        /// Returning null, or a result with no bytes, makes BulkPrintLabels redirect back to the
        /// list instead of sending a file.
        /// </summary>
        protected abstract Task<BulkFileResult> OnPrintLabelsAsync(List<int> ids);

        protected abstract Task OnOrderPickupAsync(List<int> ids);

        protected abstract Task OnCancelPickupAsync(List<int> ids);

        protected virtual string ListViewPath => "List";

        protected virtual string ListPageTitle => "Zásilky dopravců";

        protected virtual string PluginSystemName => string.Empty;

        protected BaseCarrierShipmentAdminController(
            IBulkOperationsWithCarrierShipmentsService<TShipment> shipmentService,
            ICarrierShipmentEventService<TEvent> eventService)
        {
            // Both services are required, because List and the subclass hooks depend on them.
            _shipmentService = shipmentService ?? throw new ArgumentNullException(nameof(shipmentService));
            _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        }

        [HttpGet]
        public virtual async Task<IActionResult> List(BaseShipmentSearchModel search)
        {
            // Fills in defaults for missing or invalid paging: a page of 0 becomes 1, and a page
            // size of -3 becomes 15.
            search ??= new BaseShipmentSearchModel();
            if (search.Page <= 0) search.Page = 1;
            if (search.PageSize <= 0) search.PageSize = 15;

            var shipments = await _shipmentService.SearchAsync(search);
            var ids = shipments.Select(x => x.Id).ToList();
            // Fetches the latest events for the whole page in one call, rather than querying once
            // per shipment.
            var lastEvents = await _eventService.GetLastEventsByShipmentIdsAsync(ids);

            // The list is rebuilt using the source's index, size and total count, so the pager
            // still shows the full result set and not just this page.
            var page = new global::Nop.Core.PagedList<CarrierShipmentListItemModel>(
                shipments.Select(s =>
                {
                    // A shipment with no event leaves e null, so its status falls back to the
                    // shipment's Note.
                    lastEvents.TryGetValue(s.Id, out var e);
                    return new CarrierShipmentListItemModel
                    {
                        Id = s.Id,
                        CarrierShipmentNumber = s.CarrierShipmentId ?? "",
                        NopShipmentId = s.ShipmentId,
                        OrderId = s.OrderId,
                        Weight = s.Weight,
                        UseCashOnDelivery = s.UseCashOnDelivery,
                        CashOnDeliveryAmount = s.UseCashOnDelivery ? s.CashOnDeliveryAmount.ToString("0.00") : "-",
                        CarrierPickupOrderId = s.CarrierPickupOrderId,
                        CarrierPickupOrderDateUtc = s.CarrierPickupOrderDateUtc,
                        CreatedOnUtc = s.CarrierShipmentCreatedOnUtc ?? s.CreatedOnUtc,
                        SentOnUtc = null,
                        DeliveredOnUtc = null,
                        StatusText = !string.IsNullOrWhiteSpace(e?.EventDesc)
                            ? e.EventDesc
                            : s.Note
                    };
                }).ToList(),
                shipments.PageIndex, shipments.PageSize, shipments.TotalCount);

            var model = new CarrierShipmentListModel<CarrierShipmentListItemModel>
            {
                Search = search,
                Shipments = page,
                PluginSystemName = PluginSystemName
            };

            ViewBag.PageTitle = ListPageTitle;
            return View(ListViewPath, model);
        }

        [HttpPost]
        public virtual async Task<IActionResult> BulkPrintLabels([FromForm] int[] selectedIds)
        {
            // Drops duplicate ids so each label is requested only once.
            var ids = (selectedIds ?? Array.Empty<int>()).Distinct().ToList();
            if (ids.Count == 0)
                return RedirectToAction("List", Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));

            var result = await OnPrintLabelsAsync(ids);

            if (result == null || result.Bytes == null || result.Bytes.Length == 0)
                return RedirectToAction("List", Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));

            return File(result.Bytes, result.ContentType, result.FileName);
        }

        [HttpPost]
        public virtual async Task<IActionResult> BulkOrderPickup([FromForm] int[] selectedIds)
        {
            // Keeps only positive, unique ids, e.g. [3,0,3,-1,5] becomes [3,5].
            var ids = (selectedIds ?? Array.Empty<int>())
                .Where(id => id > 0)
                .Distinct()
                .ToList();

            if (ids.Count > 0)
                await OnOrderPickupAsync(ids);

            // Redirects whether or not any ids were left to process.
            return RedirectToAction("List", Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));
        }

        [HttpPost]
        public virtual async Task<IActionResult> BulkCancelPickup([FromForm] int[] selectedIds)
        {
            var ids = (selectedIds ?? Array.Empty<int>())
                .Where(id => id > 0)
                .Distinct()
                .ToList();

            // The hook is skipped when every posted id was filtered out.
            if (ids.Count > 0)
                await OnCancelPickupAsync(ids);

            return RedirectToAction("List", Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));
        }
    }
}
