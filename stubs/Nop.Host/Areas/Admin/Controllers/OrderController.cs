// The admin order pages: order list and details (with the status change and its shipments),
// adding a shipment, shipment details with tracking, deleting a shipment, the packaging slip.
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Services.Events;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Tracking;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Areas.Admin.Models.Orders;

namespace Nop.Host.Areas.Admin.Controllers;

public record OrderEditModel(Order Order, OrderModel Model, IList<OrderItem> Items, IList<Shipment> Shipments);

public record ShipmentDetailsModel(Shipment Shipment, ShipmentModel Model, string? TrackingUrl, IList<ShipmentStatusEvent> Events);

public class OrderController : BaseAdminController
{
    private readonly IOrderService _orderService;
    private readonly IShipmentService _shipmentService;
    private readonly IShippingPluginManager _shippingPluginManager;
    private readonly Nop.Core.Events.IEventPublisher _eventPublisher;

    public OrderController(IOrderService orderService, IShipmentService shipmentService, IShippingPluginManager shippingPluginManager,
        Nop.Core.Events.IEventPublisher eventPublisher)
    {
        _orderService = orderService;
        _shipmentService = shipmentService;
        _shippingPluginManager = shippingPluginManager;
        _eventPublisher = eventPublisher;
    }

    public async Task<IActionResult> List() => View(await _orderService.SearchOrdersAsync());

    public async Task<IActionResult> Edit(int id)
    {
        var order = await _orderService.GetOrderByIdAsync(id);
        if (order == null || order.Deleted)
            return RedirectToAction(nameof(List));
        return View(new OrderEditModel(order, new OrderModel { Id = order.Id, CustomOrderNumber = order.CustomOrderNumber, CustomerId = order.CustomerId },
            await _orderService.GetOrderItemsAsync(order.Id), await _shipmentService.GetShipmentsByOrderIdAsync(order.Id)));
    }

    [HttpPost]
    public async Task<IActionResult> ChangeOrderStatus(int id, int orderStatusId)
    {
        var order = await _orderService.GetOrderByIdAsync(id);
        if (order == null)
            return RedirectToAction(nameof(List));
        var previous = order.OrderStatus;
        order.OrderStatusId = orderStatusId;
        await _orderService.UpdateOrderAsync(order);
        if (previous != order.OrderStatus)
            await _eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, previous));
        return RedirectToAction(nameof(Edit), new { id });
    }

    [HttpGet("Admin/Order/AddShipment/{id:int}", Name = "AdminOrderAddShipment")]
    public async Task<IActionResult> AddShipment(int id)
    {
        var order = await _orderService.GetOrderByIdAsync(id);
        if (order == null || order.Deleted)
            return RedirectToAction(nameof(List));
        return View(new ShipmentModel { OrderId = order.Id });
    }

    /// <summary>
    /// Makes a shipment with no shipment items, its weight taken from every order item at its full
    /// quantity; nopCommerce reads a quantity to ship for each order item from the form and adds a
    /// shipment item for each.
    /// </summary>
    [HttpPost("Admin/Order/AddShipment/{id:int}")]
    public async Task<IActionResult> AddShipment(ShipmentModel model)
    {
        var order = await _orderService.GetOrderByIdAsync(model.OrderId);
        if (order == null || order.Deleted)
            return RedirectToAction(nameof(List));
        var items = await _orderService.GetOrderItemsAsync(order.Id);
        var shipment = new Shipment
        {
            OrderId = order.Id, TrackingNumber = model.TrackingNumber, TotalWeight = items.Sum(i => (i.ItemWeight ?? 0) * i.Quantity), CreatedOnUtc = DateTime.UtcNow
        };
        await _shipmentService.InsertShipmentAsync(shipment);
        return RedirectToAction(nameof(ShipmentDetails), new { id = shipment.Id });
    }

    public async Task<IActionResult> ShipmentDetails(int id)
    {
        var shipment = await _shipmentService.GetShipmentByIdAsync(id);
        if (shipment == null)
            return RedirectToAction(nameof(List));
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        string? url = null;
        IList<ShipmentStatusEvent> events = new List<ShipmentStatusEvent>();
        // The order's shipping plugin knows where its shipments are tracked.
        var plugin = string.IsNullOrEmpty(order?.ShippingRateComputationMethodSystemName)
            ? null
            : await _shippingPluginManager.LoadPluginBySystemNameAsync(order.ShippingRateComputationMethodSystemName);
        var tracker = plugin == null ? null : await plugin.GetShipmentTrackerAsync();
        if (tracker != null && !string.IsNullOrEmpty(shipment.TrackingNumber))
        {
            url = await tracker.GetUrlAsync(shipment.TrackingNumber, shipment);
            events = await tracker.GetShipmentEventsAsync(shipment.TrackingNumber, shipment) ?? events;
        }
        return View(new ShipmentDetailsModel(shipment, new ShipmentModel { Id = shipment.Id, OrderId = shipment.OrderId, TrackingNumber = shipment.TrackingNumber }, url, events));
    }

    [HttpPost]
    public async Task<IActionResult> DeleteShipment(int id)
    {
        var shipment = await _shipmentService.GetShipmentByIdAsync(id);
        if (shipment == null)
            return RedirectToAction(nameof(List));
        await _shipmentService.DeleteShipmentAsync(shipment);
        return RedirectToAction(nameof(Edit), new { id = shipment.OrderId });
    }

    /// <summary>
    /// The packaging slip of a shipment: a one-page PDF naming the order and its items.
    /// </summary>
    public async Task<IActionResult> PdfPackagingSlip(int shipmentId)
    {
        var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
        if (shipment == null)
            return RedirectToAction(nameof(List));
        var order = await _orderService.GetOrderByIdAsync(shipment.OrderId);
        var lines = new List<string> { $"Packaging slip - shipment {shipment.Id}", $"Order {order.CustomOrderNumber}" };
        foreach (var item in await _orderService.GetOrderItemsAsync(order.Id))
            lines.Add($"{item.Quantity} x {(await _orderService.GetProductByOrderItemIdAsync(item.Id))?.Name}");
        return File(SimplePdf(lines), "application/pdf", $"packagingslip_{shipment.Id}.pdf");
    }

    /// <summary>
    /// Writes a bare one-page PDF by hand: Helvetica at 12 points, a 16-point line step down from
    /// 50,790 on an A4-sized media box, non-ASCII characters as '?', and no wrapping; nopCommerce
    /// builds the packaging slip through its PDF service instead.
    /// </summary>
    private static byte[] SimplePdf(IEnumerable<string> lines)
    {
        static string Escape(string text) => new string(text.Select(c => c < 128 ? c : '?').ToArray()).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        var content = "BT /F1 12 Tf 50 790 Td 16 TL " + string.Join(" ", lines.Select(l => $"({Escape(l)}) '")) + " ET";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
        };
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.ASCII.GetBytes(pdf.ToString());
    }
}
