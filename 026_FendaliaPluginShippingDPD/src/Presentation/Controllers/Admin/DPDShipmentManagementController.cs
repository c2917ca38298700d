/*
 * Fits DPD into the shared carrier-shipment admin controller. It supplies the plugin name, list
 * page title and list view path. The base class's hooks for printing labels, ordering pickup and
 * cancelling pickup are routed to the bulk operations service. That service is passed to the base
 * constructor and also kept here, so the hooks can call its DPD-specific methods.
 */
using Fendalia.Nop.Shipping.Controllers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Controllers.Admin;

[AuthorizeAdmin(false)]
[Area("Admin")]
[AutoValidateAntiforgeryToken]
public class DPDShipmentManagementController : BaseCarrierShipmentAdminController<DPDShipment, DPDShipmentEvent>
{
    private readonly IBulkOperationsWithCarrierShipmentsService<DPDShipment> _managementService;
    protected override string PluginSystemName => DPDDefaults.PluginSystemName;
    protected override string ListPageTitle => "Zásilky dopravce DPD";

    public DPDShipmentManagementController(
        IBulkOperationsWithCarrierShipmentsService<DPDShipment> managementService,
        ICarrierShipmentEventService<DPDShipmentEvent> eventService)
        : base(managementService, eventService)
    {
        _managementService = managementService;
    }

    protected override string ListViewPath => "~" + DPDDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/List.cshtml";

    protected override Task<BulkFileResult> OnPrintLabelsAsync(List<int> ids)
    {
        return _managementService.PrintLabelsAsync(ids);
    }

    /// <summary>
    /// Ordering a pickup maps to OrderCollectionAsync.
    /// </summary>
    protected override Task OnOrderPickupAsync(List<int> ids)
    {
        return _managementService.OrderCollectionAsync(ids);
    }

    /// <summary>
    /// Cancelling a pickup maps to CancelCollectionAsync.
    /// </summary>
    protected override Task OnCancelPickupAsync(List<int> ids)
    {
        return _managementService.CancelCollectionAsync(ids);
    }
}
