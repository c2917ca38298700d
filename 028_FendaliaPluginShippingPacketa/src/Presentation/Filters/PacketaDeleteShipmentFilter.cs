/*
 * Action filter that intercepts the admin order screen's shipment-delete POST when the shipment
 * belongs to Packeta. A shipment counts as Packeta when a Packeta shipment row exists for it, or
 * when its order's shipping rate method carries the plugin's system name. If the current store's
 * settings enable delete-on-cancel, or no Packeta row exists, the request goes on to the normal
 * delete action. Otherwise the Packeta shipment is cancelled through the admin service, a warning
 * is queued, and the browser is redirected to the order edit page without running the action, so
 * the store shipment is kept.
 */
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Filters;

public sealed class PacketaDeleteShipmentFilter : IAsyncActionFilter
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IShipmentService _shipmentService;
    private readonly INotificationService _notificationService;
    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
    private readonly IOrderService _orderService;
    private readonly IPacketaShipmentAdminService _packetaShipmentAdminService;

    public PacketaDeleteShipmentFilter(
        ISettingService settingService,
        IStoreContext storeContext,
        IShipmentService shipmentService,
        INotificationService notificationService,
        IRepository<PacketaShipment> packetaShipmentRepository,
        IOrderService orderService,
        IPacketaShipmentAdminService packetaShipmentAdminService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _shipmentService = shipmentService;
        _notificationService = notificationService;
        _packetaShipmentRepository = packetaShipmentRepository;
        _orderService = orderService;
        _packetaShipmentAdminService = packetaShipmentAdminService;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // A missing or null route value yields null, which fails the comparisons below and lets
        // the request through.
        var area = context.RouteData.Values.TryGetValue("area", out var areaValue) ? areaValue?.ToString() : null;
        var controller = context.RouteData.Values.TryGetValue("controller", out var controllerValue) ? controllerValue?.ToString() : null;
        var action = context.RouteData.Values.TryGetValue("action", out var actionValue) ? actionValue?.ToString() : null;
        var method = context.HttpContext.Request.Method?.ToUpperInvariant();

        // Area, controller and action are compared ignoring case; the method is upper-cased first
        // and then compared exactly.
        var isDeleteShipmentRequest =
            string.Equals(area, "Admin", StringComparison.OrdinalIgnoreCase)
            && string.Equals(controller, "Order", StringComparison.OrdinalIgnoreCase)
            && string.Equals(action, "DeleteShipment", StringComparison.OrdinalIgnoreCase)
            && string.Equals(method, "POST", StringComparison.Ordinal);

        if (!isDeleteShipmentRequest)
        {
            await next();
            return;
        }

        // The shipment id is read from the bound action argument "id"; when it is absent or not an
        // int, the filter steps aside.
        if (!context.ActionArguments.TryGetValue("id", out var idValue) || idValue is not int shipmentId)
        {
            await next();
            return;
        }

        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment == null)
        {
            await next();
            return;
        }

        var isPacketa = false;
        // The first Packeta row for the shipment serves both as the Packeta marker and as the
        // record to cancel later.
        var packetaShipment = await _packetaShipmentRepository.Table
            .Where(x => x.ShipmentId == shipmentId)
            .FirstOrDefaultAsync();
        if (packetaShipment != null)
        {
            isPacketa = true;
        }

        // The order is loaded in every case because it feeds both the fallback check and the final
        // redirect.
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        if (!isPacketa)
        {
            // Fallback for a Packeta order whose shipment has no Packeta row; the system name is
            // compared ignoring case.
            isPacketa = order?.ShippingRateComputationMethodSystemName != null
                && order.ShippingRateComputationMethodSystemName.Equals(PacketaDefaults.PluginSystemName, StringComparison.OrdinalIgnoreCase);
        }

        if (!isPacketa)
        {
            await next();
            return;
        }

        var store = await _storeContext.GetCurrentStoreAsync();
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);
        if (settings.DeleteOnCancel)
        {
            await next();
            return;
        }

        // A Packeta order without a Packeta row has nothing to cancel, so the normal delete runs.
        if (packetaShipment == null)
        {
            await next();
            return;
        }

        await _packetaShipmentAdminService.CancelPacketaShipmentAsync(packetaShipment);
        _notificationService.WarningNotification(
            "Packeta shipment is cancelled, but NopCommerce shipment was not deleted. Delete on cancel option is disabled in Packeta plugin configuration.",
            true);

        // Setting Result without calling next short-circuits the pipeline, so the delete action
        // never runs.
        context.Result = new RedirectToActionResult("Edit", "Order", new { area = "Admin", id = order.Id });
    }
}
