/*
 * Plugs PPL shipments into the shared carrier-shipment admin controller, which is generic over the
 * shipment and event entity types. This class supplies the plugin system name, list view path and
 * page title. It maps the three bulk hooks to the bulk operations service: label printing to
 * PrintLabelsAsync, ordering pickup to OrderCollectionAsync and cancelling pickup to
 * CancelCollectionAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Nop.Shipping.Controllers;
using Fendalia.Nop.Shipping.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Fendalia.Plugin.Shipping.PPL.Infrastructure;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;
using Fendalia.Nop.Shipping.Services.Interfaces;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Controllers.Admin;

[AutoValidateAntiforgeryToken]
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
public class PPLShipmentManagementController
    : BaseCarrierShipmentAdminController<PPLShipment, PPLShipmentEvent>
{
    protected override string PluginSystemName => PPLDefaults.PluginSystemName;
    /// <summary>
    /// A fixed literal rather than a localization resource, so the title reads the same in every
    /// admin language.
    /// </summary>
    protected override string ListPageTitle => "Zásilky dopravce PPL";

    private readonly IBulkOperationsWithCarrierShipmentsService<PPLShipment> _managementService;

    public PPLShipmentManagementController(
        IBulkOperationsWithCarrierShipmentsService<PPLShipment> managementService,
        ICarrierShipmentEventService<PPLShipmentEvent> eventService)
        : base(managementService, eventService)
    {
        // The service goes to the base class and is also kept here, so the hook overrides can call
        // it directly.
        _managementService = managementService;
    }

    protected override string ListViewPath =>
        $"~{PPLDefaults.PluginPath}/Presentation/Views/Admin/Shipment/List.cshtml";

    protected override Task<BulkFileResult> OnPrintLabelsAsync(List<int> ids)
        => _managementService.PrintLabelsAsync(ids);

    protected override Task OnOrderPickupAsync(List<int> ids)
        => _managementService.OrderCollectionAsync(ids);

    protected override Task OnCancelPickupAsync(List<int> ids)
        => _managementService.CancelCollectionAsync(ids);
}
