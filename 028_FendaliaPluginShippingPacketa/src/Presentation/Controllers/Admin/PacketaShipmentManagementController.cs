/*
 * Adapts the shared carrier-shipment admin controller to Packeta. It supplies the list title, the
 * plugin system name and the list view path. It also routes the bulk label-print, pickup-order and
 * pickup-cancel operations to the Packeta bulk operations service. The base is typed to Packeta
 * shipments and their events, and it receives the same management service together with the event
 * service.
 */
using Fendalia.Nop.Shipping.Controllers;
using Fendalia.Nop.Shipping.Services.Interfaces;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Controllers.Admin;

[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class PacketaShipmentManagementController : BaseCarrierShipmentAdminController<PacketaShipment, PacketaShipmentEvent>
{
    private readonly IBulkOperationsWithCarrierShipmentsService<PacketaShipment> _managementService;

    protected override string ListPageTitle =>
        "Zásilky dopravce Zásilkovna";

    protected override string PluginSystemName =>
        PacketaDefaults.PluginSystemName;

    public PacketaShipmentManagementController(
        IBulkOperationsWithCarrierShipmentsService<PacketaShipment> managementService,
        ICarrierShipmentEventService<PacketaShipmentEvent> eventService)
        : base(managementService, eventService)
    {
        // The same service handed to the base is kept here for the three bulk overrides.
        _managementService = managementService;
    }

    protected override string ListViewPath =>
        "~" + PacketaDefaults.PluginPath + "/Presentation/Views/Admin/Shipment/List.cshtml";

    /// <summary>
    /// Each override receives the ids of the selected shipments and returns the service's task
    /// directly, without awaiting it.
    /// </summary>
    protected override Task<Fendalia.Nop.Shipping.Presentation.Models.BulkFileResult> OnPrintLabelsAsync(
        List<int> ids)
    {
        return _managementService.PrintLabelsAsync(ids);
    }

    protected override Task OnOrderPickupAsync(List<int> ids)
    {
        return _managementService.OrderCollectionAsync(ids);
    }

    protected override Task OnCancelPickupAsync(List<int> ids)
    {
        return _managementService.CancelCollectionAsync(ids);
    }
}
