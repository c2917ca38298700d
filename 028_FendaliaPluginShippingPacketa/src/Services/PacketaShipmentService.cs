/*
 * Keeps Packeta shipment records in step with the Packeta API and with the store's own shipments
 * and orders. The sync pass loads Packeta settings for the current store and polls the SOAP
 * packetStatus call for each tracked packet. It maps the numeric code through
 * PacketaPickupStatusMetadata.StatusMap, and when the mapped status differs it saves the Packeta
 * record, the nop shipment and the order, then writes an event row. Cancellation either marks the
 * record Cancelled or unlinks it from its nop shipment, depending on DeleteOnCancel. Two probe
 * methods check SOAP and REST credentials and report a TestConnectionResult instead of throwing.
 */
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Fendalia.Plugin.Shipping.Packeta.Models;
using Fendalia.Plugin.Shipping.Packeta.Models.Enums;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using PacketaSoapService;

namespace Fendalia.Plugin.Shipping.Packeta.Services;

public class PacketaShipmentService : IPacketaShipmentService
{
    private readonly IRepository<PacketaShipment> _packetaShipmentRepository;

    private readonly IShipmentService _shipmentService;

    private readonly ILogger _logger;

    private readonly ISettingService _settingService;

    private readonly IStoreContext _storeContext;

    private readonly IOrderService _orderService;

    /// <summary>
    /// Event rows are only inserted here, through the two AddPacketaShipmentEventAsync overloads,
    /// one row per saved status change or local cancellation.
    /// </summary>
    private readonly IRepository<PacketaShipmentEvent> _packetaShipmentEventRepository;
    private readonly INotificationService _notificationService;
    private readonly IHttpClientFactory _httpClientFactory;

    public PacketaShipmentService(IRepository<PacketaShipment> packetaShipmentRepository, IShipmentService shipmentService, ILogger logger, ISettingService settingService, IStoreContext storeContext, IOrderService orderService, IRepository<PacketaShipmentEvent> packetaShipmentEventRepository, INotificationService notificationService, IHttpClientFactory httpClientFactory)
    {
        _packetaShipmentRepository = packetaShipmentRepository;
        _shipmentService = shipmentService;
        _logger = logger;
        _settingService = settingService;
        _storeContext = storeContext;
        _orderService = orderService;
        _packetaShipmentEventRepository = packetaShipmentEventRepository;
        _notificationService = notificationService;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Runs one sync pass over every tracked packet; failures are logged per packet or for the
    /// whole pass and never rethrown to the caller.
    /// </summary>
    public async Task ProccessPacketaShipmentStatuses()
    {
        // Records in these statuses are left out of the query, so a packet stops being polled once
        // it reaches PickedUpByCustomer or Cancelled.
        var pktStatusesToIgnore = new PacketaPickupStatus[] { PacketaPickupStatus.Created, PacketaPickupStatus.LinkedToNopOrder, PacketaPickupStatus.PickedUpByCustomer, PacketaPickupStatus.Cancelled };
        var store = await _storeContext.GetCurrentStoreAsync();
        var _packetaSettings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);
        // A disabled shipping method ends the pass silently, while missing credentials below are
        // logged.
        if (!_packetaSettings.ShippingEnabled)
            return;
        if (string.IsNullOrEmpty(_packetaSettings.ApiKey) || string.IsNullOrEmpty(_packetaSettings.ApiPassword) || string.IsNullOrEmpty(_packetaSettings.ApiUrl))
        {
            await _logger.InformationAsync(PacketaDefaults.PluginName + ": Unable to sync Packeta shipment statuses - Api key, Api password or ApiUrl is empty.");
            return;
        }

        // Times the whole pass, including every SOAP round trip, for the summary message written
        // after the loop.
        var stopwatch = Stopwatch.StartNew();
        var updatedCount = 0;
        try
        {
            // Only records that are linked to both a nop shipment and an order and that carry a
            // Packeta packet id are polled.
            var existingPacketaShipments = await _packetaShipmentRepository.Table.Where(x => x.ShipmentId != null && x.OrderId != null && !string.IsNullOrEmpty(x.PacketaPacketId) && !pktStatusesToIgnore.Contains(x.Status)).ToListAsync();
            foreach (var packetaShipment in existingPacketaShipments)
            {
                // The pattern repeats the query's null checks so the compiler sees OrderId and
                // PacketaPacketId as non-null below.
                if (packetaShipment.OrderId is not { } orderId || packetaShipment.PacketaPacketId is null)
                {
                    _logger.Error($"{PacketaDefaults.PluginName}: Could not proccess Packeta shipment - OrderID or PacketID was null. PacketaShipmentID {packetaShipment.Id}");
                    continue;
                }

                // A new binding and client are built for each packet; the receive limit is
                // int.MaxValue so large SOAP replies are not rejected.
                var binding = new BasicHttpsBinding();
                binding.MaxReceivedMessageSize = 2147483647;
                var ad = new EndpointAddress(_packetaSettings.ApiUrl);
                var client = new PacketeryClient(binding, ad);
                // Unknown is only a starting value: an unmapped code or a failed call skips the
                // packet, so Unknown is never written by this loop.
                var pktStatus = PacketaPickupStatus.Unknown;
                string pktStatusMessage = "";
                string pktStatusCodeStr = "";

                try
                {
                    var pktStatusRequest = await client.packetStatusAsync(_packetaSettings.ApiPassword, packetaShipment.PacketaPacketId);
                    // The code is cast to int to look it up in StatusMap; a code missing from the
                    // map skips the packet and leaves its stored status unchanged.
                    var pktStatusCodeInt = (int)pktStatusRequest.packetStatusResult.statusCode;
                    if (PacketaPickupStatusMetadata.StatusMap.TryGetValue(pktStatusCodeInt, out var mappedPacketaStatus))
                    {
                        pktStatus = mappedPacketaStatus;
                        var statusCodeNo = pktStatusRequest.packetStatusResult.statusCode;
                        pktStatusCodeStr = statusCodeNo.ToString();
                        pktStatusMessage = pktStatusRequest.packetStatusResult.statusText;
                    }
                    else
                        continue;
                } catch (Exception ex)
                {
                    // Logging and continuing means one unreachable or rejected packet does not
                    // stop the rest of the pass.
                    _logger.Error($"{PacketaDefaults.PluginName}: Error fetching packet status. PacketID: {packetaShipment.PacketaPacketId}", ex);
                    continue;
                }

                // When the status call fails or returns an unmapped code, the shipment is skipped
                // above and its stored status is kept.
                if (packetaShipment.Status == pktStatus)
                    continue;

                // update shipment
                packetaShipment.Status = pktStatus;
                // The new status is already set on the entity in memory, but if the shipment or
                // order cannot be found the loop continues before UpdateAsync, so nothing is saved
                // and the packet is polled again next pass.
                var nopShipment = await _shipmentService.GetShipmentByIdAsync(packetaShipment.ShipmentId.Value);
                var order = await _orderService.GetOrderByIdAsync(packetaShipment.OrderId.Value);
                if (nopShipment == null)
                {
                    _logger.Error($"{PacketaDefaults.PluginName}: Could not find nopcommerce shipment for packeta shipment. PacketaShipmentID {packetaShipment.Id} PacketID: {packetaShipment.PacketaPacketId}");
                    continue;
                }
                if (order == null)
                {
                    _logger.Error($"{PacketaDefaults.PluginName}: Could not find nopcommerce order for packeta shipment. PacketaShipmentID {packetaShipment.Id} PacketID: {packetaShipment.PacketaPacketId}");
                    continue;
                }

                // Departed stamps the shipped date and moves the order to Shipped; other statuses
                // that have no branch here only change the Packeta record.
                if (pktStatus == PacketaPickupStatus.Departed)
                {
                    nopShipment.ShippedDateUtc = DateTime.UtcNow;
                    order.ShippingStatus = ShippingStatus.Shipped;
                }
                // ReadyForPickup only stamps the pickup date; the order's shipping status is left
                // as it was.
                if (pktStatus == PacketaPickupStatus.ReadyForPickup)
                    nopShipment.ReadyForPickupDateUtc = DateTime.UtcNow;
                // Pickup by the customer completes the order and stamps the delivery date; the
                // next pass's query then skips this record.
                if (pktStatus == PacketaPickupStatus.PickedUpByCustomer)
                {
                    order.ShippingStatus = ShippingStatus.Delivered;
                    order.OrderStatus = OrderStatus.Complete;
                    nopShipment.DeliveryDateUtc = DateTime.UtcNow;
                }

                // The Packeta record, the nop shipment and the order are each saved by their own
                // call, in that order.
                await _packetaShipmentRepository.UpdateAsync(packetaShipment);
                await _shipmentService.UpdateShipmentAsync(nopShipment);
                await _orderService.UpdateOrderAsync(order);

                // The stored ShipmentId is preferred for the event; Location stays empty because
                // the status reply used here supplies none.
                await AddPacketaShipmentEventAsync(new PacketaShipmentEvent
                {
                    PacketaShipmentId = packetaShipment.Id,
                    NopShipmentId = packetaShipment.ShipmentId ?? nopShipment.Id,
                    StatusCode = pktStatusCodeStr?.Trim(),
                    EventDesc = pktStatusMessage?.Trim(),
                    Location = "",
                    CreatedOnUtc = DateTime.UtcNow
                });
                // Counts only packets whose new status was saved, not every packet that was
                // polled.
                updatedCount++;
            }

            stopwatch.Stop();
            await _logger.InformationAsync($"{PacketaDefaults.PluginName}: Shipment status sync completed. Updated {updatedCount} shipment(s) in {stopwatch.Elapsed.TotalSeconds:F2} seconds.");
        } catch (Exception ex)
        {
            // Catches failures of the query and of the per-packet saves; such an error ends the
            // pass early and the summary line is not logged.
            _logger.Error($"{PacketaDefaults.PluginName}: Fatal error processing packeta shipment.", ex);
        }
    }

    /// <summary>
    /// Builds and inserts an event from loose values after checking that the parent Packeta record
    /// exists; if nopShipmentId is null, the parent's ShipmentId fills it. Errors are logged, not
    /// thrown.
    /// </summary>
    public async Task AddPacketaShipmentEventAsync(int packetaShipmentId, int? nopShipmentId, string statusCode, string description, string location = "")
    {
        // An event with neither a code nor a description carries nothing, so it is dropped before
        // any database call.
        if (string.IsNullOrWhiteSpace(statusCode) && string.IsNullOrWhiteSpace(description))
            return;

        try
        {
            var ship = await _packetaShipmentRepository.GetByIdAsync(packetaShipmentId);
            if (ship == null)
            {
                await _logger.WarningAsync($"{PacketaDefaults.PluginName}: Attempted to log event for non-existent PacketaShipment ID: {packetaShipmentId}", customer: null);
                return;
            }

            var shipmentEvent = new PacketaShipmentEvent
            {
                PacketaShipmentId = packetaShipmentId,
                NopShipmentId = nopShipmentId ?? ship.ShipmentId,
                StatusCode = statusCode?.Trim(),
                EventDesc = description?.Trim(),
                Location = location,
                CreatedOnUtc = DateTime.UtcNow
            };

            await _packetaShipmentEventRepository.InsertAsync(shipmentEvent);
        } catch (Exception ex)
        {
            await _logger.ErrorAsync($"{PacketaDefaults.PluginName}: Error while adding shipment event for PacketaShipment ID {packetaShipmentId}.", ex, customer: null);
        }
    }

    /// <summary>
    /// Inserts a ready-made event without loading its parent; a null event throws, and a blank
    /// event or a non-positive PacketaShipmentId is dropped silently.
    /// </summary>
    public async Task AddPacketaShipmentEventAsync(PacketaShipmentEvent shipmentEvent)
    {
        if (shipmentEvent == null)
            throw new ArgumentNullException(nameof(shipmentEvent));

        if (string.IsNullOrWhiteSpace(shipmentEvent.StatusCode) && string.IsNullOrWhiteSpace(shipmentEvent.EventDesc))
            return;

        if (shipmentEvent.PacketaShipmentId <= 0)
            return;

        try
        {
            await _packetaShipmentEventRepository.InsertAsync(shipmentEvent);
        } catch (Exception ex)
        {
            await _logger.ErrorAsync($"{PacketaDefaults.PluginName}: Error while adding shipment event for PacketaShipment ID {(shipmentEvent.PacketaShipmentId > 0 ? shipmentEvent.PacketaShipmentId.ToString() : "unknown")}.", ex, customer: null);
        }
    }

    /// <summary>
    /// Cancels a packet at Packeta and/or unlinks it locally, reporting the outcome to the admin
    /// through notifications, most of them kept for the next request; it returns nothing and does
    /// not throw.
    /// </summary>
    public async Task CancelPacketaShipmentAsync(PacketaShipment packetaShipmentToCancel)
    {
        if (packetaShipmentToCancel == null)
            return;

        try
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

            if (string.IsNullOrEmpty(settings.ApiKey) || string.IsNullOrEmpty(settings.ApiPassword) || string.IsNullOrEmpty(settings.ApiUrl))
            {
                _notificationService.WarningNotification($"{PacketaDefaults.PluginName}: Missing plugin configuration, data was not sent to Packeta API. Manual shipment processing required.", persistForTheNextRequest: true);
                return;
            }

            // A null OrderId is passed to the lookup as 0.
            var order = await _orderService.GetOrderByIdAsync(packetaShipmentToCancel.OrderId ?? 0);
            if (order == null)
            {
                await _logger.ErrorAsync($"{PacketaDefaults.PluginName} - Could not find order for packeta shipment: {packetaShipmentToCancel.Id} .. shipmentID: {packetaShipmentToCancel.ShipmentId}");
                _notificationService.ErrorNotification($"{PacketaDefaults.PluginName} error: Could not find packeta shipment order. Check error log.", true);
                return;
            }

            // For packets already picked up or delivered, no API call is made; with DeleteOnCancel
            // and a linked shipment the record is unlinked and the order goes back to Pending, and
            // the warning is shown either way.
            if (packetaShipmentToCancel.Status is PacketaPickupStatus.PickedUpByCustomer or PacketaPickupStatus.PickedUpByCarrier or PacketaPickupStatus.Delivered)
            {
                if (settings.DeleteOnCancel)
                {
                    if (packetaShipmentToCancel.ShipmentId != null && packetaShipmentToCancel.ShipmentId != 0)
                    {
                        packetaShipmentToCancel.Status = PacketaPickupStatus.LinkedToNopOrder;
                        packetaShipmentToCancel.ShipmentId = null;
                        packetaShipmentToCancel.PacketaPacketId = null;
                        await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel);

                        order.OrderStatus = OrderStatus.Pending;
                        await _orderService.UpdateOrderAsync(order);
                    }
                }

                _notificationService.WarningNotification($"{PacketaDefaults.PluginName}: Packeta shipment is already delivered or cancelled.");
                return;
            }

            // Without a packet id there is nothing to cancel at Packeta; DeleteOnCancel then only
            // detaches the nop shipment and leaves the order status as it is.
            if (string.IsNullOrWhiteSpace(packetaShipmentToCancel.PacketaPacketId))
            {
                if (settings.DeleteOnCancel)
                {
                    packetaShipmentToCancel.Status = PacketaPickupStatus.LinkedToNopOrder;
                    packetaShipmentToCancel.ShipmentId = null;
                    await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel);

                    _notificationService.SuccessNotification($"{PacketaDefaults.PluginName}: Shipment was not created in Packeta, unlinked locally from the Nop shipment.");
                    return;
                }
                _notificationService.ErrorNotification($"{PacketaDefaults.PluginName}: Cannot cancel – PacketaPacketId is missing.", true);
                return;
            }

            // This binding forces transport security and allows 60 seconds for sending and
            // receiving, unlike the binding used by the sync pass.
            var binding = new BasicHttpsBinding
            {
                MaxReceivedMessageSize = 2147483647,
                Security = { Mode = BasicHttpsSecurityMode.Transport },
                SendTimeout = TimeSpan.FromSeconds(60),
                ReceiveTimeout = TimeSpan.FromSeconds(60)
            };

            // The using declaration disposes the client when the method leaves this scope.
            using var client = new PacketeryClient(binding, new EndpointAddress(settings.ApiUrl));
            var cancelResp = await client.cancelPacketAsync(settings.ApiPassword, packetaShipmentToCancel.PacketaPacketId);

            // Only a null reply counts as failure here; rejections from the service arrive as a
            // FaultException, handled by the first catch below.
            if (cancelResp == null)
            {
                await _logger.WarningAsync($"{PacketaDefaults.PluginName} - cancelPacketAsync did not return success. PacketId: {packetaShipmentToCancel.PacketaPacketId}");
                _notificationService.ErrorNotification($"{PacketaDefaults.PluginName}: Failed to cancel the shipment on Packeta side.", true);
                return;
            }

            // Without DeleteOnCancel the link to the nop shipment is kept, the record becomes
            // Cancelled, which the sync query skips, and a Cancelled event is written.
            if (!settings.DeleteOnCancel)
            {
                packetaShipmentToCancel.Status = PacketaPickupStatus.Cancelled;
                await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel);
                await AddPacketaShipmentEventAsync(new PacketaShipmentEvent
                {
                    PacketaShipmentId = packetaShipmentToCancel.Id,
                    NopShipmentId = packetaShipmentToCancel.ShipmentId,
                    StatusCode = PacketaPickupStatus.Cancelled.ToString(),
                    EventDesc = "Packeta shipment was cancelled.",
                    Location = "",
                    CreatedOnUtc = DateTime.UtcNow
                });

                _notificationService.SuccessNotification($"{PacketaDefaults.PluginName}: Shipment was succesfully canceled.", persistForTheNextRequest: true);
                return;
            }

            // With DeleteOnCancel the record returns to LinkedToNopOrder with no shipment or
            // packet id, the order goes back to Pending, and no event is written.
            packetaShipmentToCancel.Status = PacketaPickupStatus.LinkedToNopOrder;
            packetaShipmentToCancel.ShipmentId = null;
            packetaShipmentToCancel.PacketaPacketId = null;
            await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel);

            order.OrderStatus = OrderStatus.Pending;
            await _orderService.UpdateOrderAsync(order);

            _notificationService.SuccessNotification($"{PacketaDefaults.PluginName}: Shipment was cancelled and unlinked from NOP shipment", persistForTheNextRequest: true);
        } catch (FaultException ex)
        {
            // SOAP faults are caught before the general handler so they get their own log and
            // notification text.
            await _logger.ErrorAsync($"{PacketaDefaults.PluginName} - SOAP fault while cancelling shipment.", ex);
            _notificationService.ErrorNotification($"{PacketaDefaults.PluginName}: SOAP fault occurred while cancelling the shipment.", true);
        } catch (Exception ex)
        {
            await _logger.ErrorAsync($"{PacketaDefaults.PluginName} - Error cancelling Packeta shipment (cancelPacketAsync)", ex);
            _notificationService.ErrorNotification($"{PacketaDefaults.PluginName}: Error occurred while cancelling the shipment - " + ex.Message, true);
        }
    }

    /// <summary>
    /// Checks that the SOAP endpoint answers and accepts the password by sending a status request
    /// for a packet that should not exist, with five-second timeouts and a 1 MB message limit.
    /// </summary>
    public async Task<TestConnectionResult> TestSoapAsync(string soapUrl, string apiPassword)
    {
        // Transport security is used only when the URL starts with https, ignoring case, so plain
        // http endpoints can also be tested.
        var basic = new BasicHttpBinding(soapUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
        basic.OpenTimeout = TimeSpan.FromSeconds(5);
        basic.CloseTimeout = TimeSpan.FromSeconds(5);
        basic.SendTimeout = TimeSpan.FromSeconds(5);
        basic.ReceiveTimeout = TimeSpan.FromSeconds(5);
        basic.MaxReceivedMessageSize = 1024 * 1024;
        basic.ReaderQuotas.MaxStringContentLength = 1024 * 1024;

        var endpoint = new EndpointAddress(soapUrl);
        var factory = new ChannelFactory<Packetery>(basic, endpoint);
        var channel = factory.CreateChannel();

        try
        {
            // A made-up packet id is expected to fail lookup; that fault still shows that the
            // service was reached and the password was accepted.
            var probe = new packetStatusRequest(apiPassword, "TEST-NONEXISTENT-ID");
            await channel.packetStatusAsync(probe);
            return TestConnectionResult.Success(); // if it didn't fault, soap it is good :)
        } catch (FaultException<PacketIdFault>)
        {
            // PacketIdFault means the request got past authentication, so it counts as success.
            return TestConnectionResult.Success();
        } catch (FaultException<IncorrectApiPasswordFault>)
        {
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.BadApiPassword");
        } catch (EndpointNotFoundException)
        {
            // EndpointNotFoundException derives from CommunicationException, so it has to be
            // caught before that broader handler.
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.HttpFail", 0, "Endpoint not found");
        } catch (CommunicationException ex)
        {
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", ex.GetType().Name, ex.Message);
        } catch (Exception ex)
        {
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", ex.GetType().Name, ex.Message);
        } finally
        {
            // Close can throw on a faulted channel, so the catch falls back to Abort to release
            // the channel and the factory.
            try
            {
                (channel as IClientChannel)?.Close();
                factory?.Close();
            } catch
            {
                (channel as IClientChannel)?.Abort();
                factory?.Abort();
            }
        }
    }

    /// <summary>
    /// Checks the API key by requesting the branch feed URL built with the escaped key: 200
    /// succeeds, 401 or 403 means a bad key, and any other status is reported with its numeric code
    /// and name.
    /// </summary>
    public async Task<TestConnectionResult> TestRestAsync(string apiKey, CancellationToken ct = default)
    {
        var url = string.Format(PacketaDefaults.PacketaBranchesFeedUrlTemplate, Uri.EscapeDataString(apiKey));

        var http = _httpClientFactory.CreateClient();
        // The five-second timeout is set on the client from the factory, so a slow feed ends in
        // the TaskCanceledException handler.
        http.Timeout = TimeSpan.FromSeconds(5);

        try
        {
            using var response = await http.GetAsync(url, ct);
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                return TestConnectionResult.Success();

            if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized or System.Net.HttpStatusCode.Forbidden)
                return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.BadApiKey");

            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.HttpFail", (int)response.StatusCode, response.StatusCode.ToString());
        } catch (TaskCanceledException)
        {
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.RestTimeout");
        } catch (Exception ex)
        {
            // Any other error, such as a DNS or connection failure, is reported with its exception
            // type name and message.
            return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", ex.GetType().Name, ex.Message);
        }
    }
}
