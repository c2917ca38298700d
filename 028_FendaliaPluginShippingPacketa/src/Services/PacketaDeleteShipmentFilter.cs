/*
 * Intercepts the admin request that deletes a shipment so that a Packeta-linked shipment is
 * cancelled at Packeta instead of removed. Other requests pass on unchanged, and so does a delete
 * whose shipment is missing, is not linked to Packeta, or has no PacketaShipment record. A
 * shipment counts as Packeta's if a PacketaShipment row references it, or if its order was shipped
 * with this plugin's rate method. When DeleteOnCancel is on, the deletion simply proceeds.
 * Otherwise the Packeta shipment is cancelled, a warning is queued and the admin is redirected to
 * the order, so the delete action never runs.
 */
using Fendalia.Plugin.Shipping.Packeta.Components;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Data;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Core.Domain.Shipping;
using Nop.Core.Domain.Orders;
using Nop.Core;
using Nop.Core.Domain.Stores;

namespace Fendalia.Plugin.Shipping.Packeta.Services;

/// <summary>
/// Sleduje mazání zásilky (nemáme žádnou metodu IShipmentTracker, která by běžela při mazání zásilky)
/// </summary>
public sealed class PacketaDeleteShipmentFilter : IAsyncActionFilter
{
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IShipmentService _shipmentService;
    private readonly INotificationService _notificationService;
    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
    private readonly IOrderService _orderService;
    private readonly IPacketaShipmentService _packetaShipmentService;

    public PacketaDeleteShipmentFilter(ISettingService settingService,
        IStoreContext storeContext, IShipmentService shipmentService,
        INotificationService notificationService,
        IRepository<PacketaShipment> packetaShipmentRepository,
        IOrderService orderService, IPacketaShipmentService packetaShipmentService)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _shipmentService = shipmentService;
        _notificationService = notificationService;
        _packetaShipmentRepository = packetaShipmentRepository;
        _orderService = orderService;
        _packetaShipmentService = packetaShipmentService;
    }

    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        // --- filter by route / request ---------------------------------
        var area = context.RouteData.Values.TryGetValue("area", out var areaObj) ? areaObj?.ToString() : null;
        var controller = context.RouteData.Values.TryGetValue("controller", out var controllerObj)
            ? controllerObj?.ToString()
            : null;
        var action = context.RouteData.Values.TryGetValue("action", out var actionObj)
            ? actionObj?.ToString()
            : null;
        var method = context.HttpContext.Request.Method?.ToUpperInvariant();

        // Only the admin POST to Order/DeleteShipment is handled. Area, controller and action are
        // compared ignoring case, and the method is upper-cased before the exact compare.
        if (!string.Equals(area, "Admin", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(controller, "Order", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(action, "DeleteShipment", StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(method, "POST", StringComparison.Ordinal))
        {
            await next();
            return;
        }

        // Nop OrderController.DeleteShipment(int id)
        if (!context.ActionArguments.TryGetValue("id", out var idObj) || idObj is not int shipmentId)
        {
            await next();
            return;
        }

        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment is null)
        {
            await next();
            return;
        }
        
        var isPacketa = false;
        // check the entity
        var packetaShipment = await _packetaShipmentRepository.Table
            .Where(x => x.ShipmentId == shipmentId)
            .FirstOrDefaultAsync();

        // A PacketaShipment row is enough. The order's rate method is checked below only when no
        // row exists.
        if (packetaShipment != null)
        {
            isPacketa = true;
        }
        
        // The order is loaded in every case because the redirect at the end needs its id.
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);

        if (!isPacketa)
        {
            isPacketa = order?.ShippingRateComputationMethodSystemName != null && order.ShippingRateComputationMethodSystemName.Equals(PacketaDefaults.PluginSystemName,
                StringComparison.OrdinalIgnoreCase);
        }


        if (!isPacketa)
        {
            // neither a Packeta shipment nor an order shipped by Packeta, let the deletion proceed
            await next();
            return;
        }
        
        // Settings are read for the current store, the same store-scoped lookup PacketaPlugin
        // uses.
        var store = await _storeContext.GetCurrentStoreAsync();
        var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

        // Delete on cancel is enabled, let the deletion proceed
        if (settings.DeleteOnCancel)
        {
            await next();
            return;
        }
        
        // If only the order check matched, packetaShipment is null here and there is nothing to
        // cancel, so the deletion proceeds.
        if (packetaShipment is null)
        {
            await next();
            return;
        }
        // Cancellation runs before the result is set. If it throws, no warning or redirect follows
        // and the delete action does not run.
        await _packetaShipmentService.CancelPacketaShipmentAsync(packetaShipment!);

        // persistForTheNextRequest keeps the warning alive through the redirect below.
        _notificationService.WarningNotification("Packeta shipment is cancelled, but NopCommerce shipment was not deleted. Delete on cancel option is disabled in Packeta plugin configuration.", persistForTheNextRequest: true);

        // Setting context.Result without calling next short-circuits the pipeline, so nop's
        // DeleteShipment action is skipped and its shipment stays.
        context.Result = new RedirectToActionResult(
            "Edit",
            "Order",
            new { area = "Admin", id = order!.Id });
    }
}
