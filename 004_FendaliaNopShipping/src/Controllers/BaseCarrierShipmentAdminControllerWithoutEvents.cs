/*
 * Generic admin base for carrier shipments. List fixes paging defaults and renders one page from
 * the injected service's search. Three POST bulk actions pass the selected ids to abstract hooks
 * that each carrier subclass implements. Each action redirects back to List with the current query
 * string copied as route values, so filters and paging are kept; only a non-empty label PDF is
 * returned as a file instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Core.Domain;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;

namespace Fendalia.Nop.Shipping.Controllers
{
    public abstract class BaseCarrierShipmentAdminController<TShipment> : BaseAdminController
        where TShipment : BaseCarrierShipment
    {
        protected readonly ICarrierShipmentService<TShipment> _shipmentService;

        protected BaseCarrierShipmentAdminController(ICarrierShipmentService<TShipment> shipmentService)
        {
            // A null service fails at construction instead of on the first request.
            _shipmentService = shipmentService ?? throw new ArgumentNullException(nameof(shipmentService));
        }

        [HttpGet]
        public virtual async Task<IActionResult> List(BaseShipmentSearchModel search)
        {
            // A missing model gets defaults, and a page or page size of zero or less becomes 1 and
            // 15; for example, Page=-2 and PageSize=0 search page 1 with 15 rows.
            search ??= new BaseShipmentSearchModel();
            if (search.Page <= 0) search.Page = 1;
            if (search.PageSize <= 0) search.PageSize = 15;

            var pagedList = await _shipmentService.SearchAsync(search);

            var model = new CarrierShipmentListModel<TShipment>
            {
                Search = search,
                Shipments = pagedList
            };

            return View(model);
        }

        [HttpPost]
        public virtual async Task<IActionResult> BulkPrintLabels(List<int> selectedIds)
        {
            if (selectedIds == null || selectedIds.Count == 0)
            {
                // Each query key becomes one string value, and a repeated key is joined with
                // commas by StringValues.ToString.
                return RedirectToAction("List", HttpContext.Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));
            }

            var pdf = await OnPrintLabelsAsync(selectedIds);

            // A null or empty result sends the user back to the list instead of an empty download.
            if (pdf == null || pdf.Length == 0)
            {
                return RedirectToAction("List", HttpContext.Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));
            }

            return File(pdf, "application/pdf", "labels.pdf");
        }

        [HttpPost]
        public virtual async Task<IActionResult> BulkOrderPickup(List<int> selectedIds)
        {
            // An empty selection skips the hook but still redirects.
            if (selectedIds != null && selectedIds.Any())
            {
                await OnOrderPickupAsync(selectedIds);
            }

            return RedirectToAction("List", HttpContext.Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));
        }

        [HttpPost]
        public virtual async Task<IActionResult> BulkCancelPickup(List<int> selectedIds)
        {
            if (selectedIds != null && selectedIds.Any())
            {
                await OnCancelPickupAsync(selectedIds);
            }

            return RedirectToAction("List", HttpContext.Request.Query.ToDictionary(k => k.Key, v => (object)v.Value.ToString()));
        }

        /// <summary>
        /// Returns PDF bytes for the given ids; a null or empty result makes BulkPrintLabels
        /// redirect.
        /// </summary>
        protected abstract Task<byte[]> OnPrintLabelsAsync(List<int> ids);

        protected abstract Task OnOrderPickupAsync(List<int> ids);

        protected abstract Task OnCancelPickupAsync(List<int> ids);
    }
}
