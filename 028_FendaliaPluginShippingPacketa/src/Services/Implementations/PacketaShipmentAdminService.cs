/*
 * Runs the admin-side Packeta operations for nopCommerce orders: cancelling a carrier packet and
 * unlinking it locally, testing SOAP and REST connectivity, filling and saving the per-order
 * shipment form, and fetching label PDFs. The cancel and label methods first load PacketaSettings
 * for the current store and stop early with a notification or status when the API URL, key or
 * password is empty. The shared state is the PacketaShipment row found by order id. Cancelling and
 * saving change that row and write it back through the repository, and cancelling may also reset
 * the nop order to Pending. SOAP calls go through the generated Packetery client against the
 * configured URL, while the REST test calls the branch feed over HttpClient.
 */
using System.ServiceModel;
using Fendalia.Nop.Shipping.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Fendalia.Plugin.Shipping.Packeta.Core.Enums;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure;
using Fendalia.Plugin.Shipping.Packeta.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Helpers;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Shipping;
using Nop.Web.Areas.Admin.Models.Orders;
using System.Globalization;
using System.Net;
using System.ServiceModel.Channels;
using PacketaSoapService;

namespace Fendalia.Plugin.Shipping.Packeta.Services.Implementations
{
    /// <summary>
    /// Keeps no state besides the injected services, so each call reads settings and rows fresh and
    /// the instance can be shared between requests.
    /// </summary>
    public class PacketaShipmentAdminService : IPacketaShipmentAdminService
    {
        private readonly IRepository<PacketaShipment> _packetaShipmentRepository;
        private readonly IShipmentService _shipmentService;
        private readonly IOrderService _orderService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ICustomerService _customerService;
        private readonly IAddressService _addressService;

        public PacketaShipmentAdminService(IRepository<PacketaShipment> packetaShipmentRepository, IShipmentService shipmentService, IOrderService orderService, ISettingService settingService, IStoreContext storeContext, ILogger logger, INotificationService notificationService, IHttpClientFactory httpClientFactory, ICustomerService customerService, IAddressService addressService)
        {
            _packetaShipmentRepository = packetaShipmentRepository;
            _shipmentService = shipmentService;
            _orderService = orderService;
            _settingService = settingService;
            _storeContext = storeContext;
            _logger = logger;
            _notificationService = notificationService;
            _httpClientFactory = httpClientFactory;
            _customerService = customerService;
            _addressService = addressService;
        }

        /// <summary>
        /// Takes the shipment through one of four paths: an already finished status is handled
        /// locally, a packet that was never created at Packeta is handled locally, a remote cancel
        /// keeps the row, and a remote cancel with DeleteOnCancel unlinks the row and reopens the
        /// order. A null argument returns silently. Every other failure, exceptions included, is
        /// reported through admin notifications and never thrown to the caller.
        /// </summary>
        public async Task CancelPacketaShipmentAsync(PacketaShipment packetaShipmentToCancel)
        {
            if (packetaShipmentToCancel == null)
                return;

            try
            {
                // Settings are per store, so the credentials used are those of the store that
                // serves the current admin request.
                var store = await _storeContext.GetCurrentStoreAsync();
                var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

                // All three credentials must be set before anything changes; in this branch
                // neither the row nor the order is touched.
                if (string.IsNullOrEmpty(settings.ApiKey)
                    || string.IsNullOrEmpty(settings.ApiPassword)
                    || string.IsNullOrEmpty(settings.ApiUrl))
                {
                    _notificationService.WarningNotification("Packeta: Missing plugin configuration, data was not sent to Packeta API. Manual shipment processing required.", logged: true);
                    return;
                }

                // A shipment with no OrderId is looked up with id 0, because GetValueOrDefault
                // turns null into 0.
                global::Nop.Core.Domain.Orders.Order? order =
                    await _orderService.GetOrderByIdAsync(packetaShipmentToCancel.OrderId.GetValueOrDefault());

                if (order == null)
                {
                    await _logger.ErrorAsync($"Packeta - Could not find order for packeta shipment: {packetaShipmentToCancel.Id} .. shipmentID: {packetaShipmentToCancel.ShipmentId}");
                    _notificationService.ErrorNotification("Packeta error: Could not find packeta shipment order. Check error log.", logged: true);
                    return;
                }

                // Finished statuses get no API call. With DeleteOnCancel and a ShipmentId that is
                // set and not 0, the row is reset to LinkedToNopOrder, its carrier data is cleared
                // and the order goes back to Pending. A null or 0 ShipmentId skips that reset.
                // Both cases still end with the warning.
                if (packetaShipmentToCancel.Status is PacketaPickupStatus.PickedUpByCustomer or PacketaPickupStatus.UnableToCollect or PacketaPickupStatus.Cancelled)
                {
                    if (settings.DeleteOnCancel)
                    {
                        if (packetaShipmentToCancel.ShipmentId.HasValue &&
                            packetaShipmentToCancel.ShipmentId.Value != 0)
                        {
                            {
                                // The row is saved before the order. If the order update throws,
                                // the general catch reports an error, but the row stays reset.
                                packetaShipmentToCancel.Status = PacketaPickupStatus.LinkedToNopOrder;
                                packetaShipmentToCancel.ShipmentId = null;
                                packetaShipmentToCancel.CarrierShipmentId = null;
                                packetaShipmentToCancel.CarrierShipmentCreatedOnUtc = null;
                                await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel, true);
                                order.OrderStatus = global::Nop.Core.Domain.Orders.OrderStatus.Pending;
                                await _orderService.UpdateOrderAsync(order);
                            }
                        }
                    }

                    _notificationService.WarningNotification("Packeta: Packeta shipment is already delivered or cancelled.", logged: true);
                    return;
                }


                // With no carrier id there is no packet at Packeta to cancel. Under DeleteOnCancel
                // only Status and ShipmentId are cleared here, and the order status is left as it
                // is, unlike the other unlink paths.
                if (string.IsNullOrWhiteSpace(packetaShipmentToCancel.CarrierShipmentId))
                {
                    if (settings.DeleteOnCancel)
                    {
                        packetaShipmentToCancel.Status = PacketaPickupStatus.LinkedToNopOrder;
                        packetaShipmentToCancel.ShipmentId = null;
                        await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel, true);

                        _notificationService.SuccessNotification("Packeta: Shipment was not created in Packeta, unlinked locally from the Nop shipment.", logged: true);
                    }
                    else
                    {
                        _notificationService.ErrorNotification("Packeta: Cannot cancel – CarrierShipmentId is missing.", logged: true);

                    }
                    return;
                }

                // The binding uses transport security, so ApiUrl is expected to be https; any
                // exception from building the client ends in the general catch. The 60-second send
                // and receive limits bound how long the admin request waits.
                var binding = new BasicHttpsBinding
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    Security = { Mode = BasicHttpsSecurityMode.Transport },
                    SendTimeout = TimeSpan.FromSeconds(60),
                    ReceiveTimeout = TimeSpan.FromSeconds(60)
                };

                using var client = new PacketeryClient(
                    binding,
                    new EndpointAddress(settings.ApiUrl)
                );

                // The remote cancel needs only the API password and the carrier packet id; ApiKey
                // is not sent.
                var cancelResponse = await client.cancelPacketAsync(
                    settings.ApiPassword,
                    packetaShipmentToCancel.CarrierShipmentId);

                // A null response counts as failure and the local row stays unchanged. A SOAP
                // error arrives as a FaultException and goes to the first catch instead.
                if (cancelResponse == null)
                {
                    await _logger.WarningAsync("Packeta - cancelPacketAsync did not return success. PacketId: " + packetaShipmentToCancel.CarrierShipmentId);
                    _notificationService.ErrorNotification("Packeta: Failed to cancel the shipment on Packeta side.", logged: true);
                    return;
                }

                // Without DeleteOnCancel the row is kept with status Cancelled and keeps its
                // ShipmentId and carrier id, and the order status is not touched.
                if (!settings.DeleteOnCancel)
                {
                    packetaShipmentToCancel.Status = PacketaPickupStatus.Cancelled;
                    await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel, true);
                    _notificationService.SuccessNotification("Packeta: Shipment was succesfully canceled.", logged: true);
                    return;
                }
                // Returning the row to LinkedToNopOrder makes it visible again to
                // PrepareShipmentConfigurationModelAsync, which looks only at rows in that status.
                packetaShipmentToCancel.Status = PacketaPickupStatus.LinkedToNopOrder;
                packetaShipmentToCancel.ShipmentId = null;
                packetaShipmentToCancel.CarrierShipmentId = null;
                await _packetaShipmentRepository.UpdateAsync(packetaShipmentToCancel, true);

                order.OrderStatus = global::Nop.Core.Domain.Orders.OrderStatus.Pending;
                await _orderService.UpdateOrderAsync(order);
                _notificationService.SuccessNotification("Packeta: Shipment was cancelled and unlinked from NOP shipment", logged: true);
            }
            catch (FaultException ex)
            {
                // FaultException derives from Exception, so this handler must stay above the
                // general one to be reached.
                await _logger.ErrorAsync("Packeta - SOAP fault while cancelling shipment.", ex);
                _notificationService.ErrorNotification("Packeta: SOAP fault occurred while cancelling the shipment.", logged: true);

            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("Packeta - Error cancelling Packeta shipment (cancelPacketAsync)", ex);
                // The raw exception message is shown to the admin in the notification.
                _notificationService.ErrorNotification("Packeta: Error occurred while cancelling the shipment - " + ex.Message, logged: true);
            }

        }

        public async Task<TestConnectionResult> TestSoapAsync(string soapUrl, string apiPassword)
        {
            Packetery? channel = null;
            ChannelFactory<Packetery>? factory = null;

            try
            {
                var binding = new BasicHttpBinding(soapUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
                {
                    OpenTimeout = TimeSpan.FromSeconds(5),
                    CloseTimeout = TimeSpan.FromSeconds(5),
                    SendTimeout = TimeSpan.FromSeconds(5),
                    ReceiveTimeout = TimeSpan.FromSeconds(5),
                    MaxReceivedMessageSize = 1024 * 1024
                };
                binding.ReaderQuotas.MaxStringContentLength = 1024 * 1024;

                var endpoint = new EndpointAddress(soapUrl);
                factory = new ChannelFactory<Packetery>(binding, endpoint);
                channel = factory.CreateChannel();

                try
                {
                    // The id is not expected to exist. A PacketIdFault therefore shows that the
                    // server was reached and processed the request, and it counts as success, just
                    // like a normal reply. A password fault maps to BadApiPassword.
                    var req = new packetStatusRequest(apiPassword, "TEST-NONEXISTENT-ID");
                    await channel.packetStatusAsync(req);
                    return TestConnectionResult.Success();
                }
                catch (FaultException<PacketIdFault>)
                {
                    return TestConnectionResult.Success();
                }
                catch (FaultException<IncorrectApiPasswordFault>)
                {
                    return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.BadApiPassword");
                }
                catch (EndpointNotFoundException)
                {
                    // EndpointNotFoundException derives from CommunicationException, and typed
                    // faults derive from it too, so these handlers must stay above the
                    // CommunicationException catch. Here 0 stands in as the status code because no
                    // HTTP response exists.
                    return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.HttpFail", 0, "Endpoint not found");
                }
                catch (CommunicationException cex)
                {
                    return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", cex.GetType().Name, cex.Message);
                }
                catch (Exception ex)
                {
                    return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", ex.GetType().Name, ex.Message);
                }
                finally
                {
                    // Closes the channel gracefully. If Close throws, for example on a faulted
                    // channel, Abort releases it instead. This runs after the return value is set,
                    // so cleanup errors never change the result.
                    try
                    {
                        if (channel is IClientChannel cc)
                            cc.Close();

                        factory?.Close();
                    }
                    catch
                    {
                        (channel as IClientChannel)?.Abort();
                        factory?.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures while setting up, before the inner try. A null soapUrl fails on
                // StartsWith, and a malformed URL fails in EndpointAddress.
                return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>
        /// Tests the API key by downloading the branch feed, with the key escaped into the URL
        /// template. A 200 response is success and 401 or 403 maps to BadApiKey. Any other status
        /// maps to HttpFail with its code and name, so a 500 becomes Fail(…, 500,
        /// "InternalServerError").
        /// </summary>
        public async Task<TestConnectionResult> TestRestAsync(string apiKey, CancellationToken ct = default)
        {
            // This line sits outside the try, so a null apiKey throws ArgumentNullException from
            // Uri.EscapeDataString to the caller instead of returning a Fail result.
            var url = string.Format(PacketaDefaults.PacketaBranchesFeedUrlTemplate, Uri.EscapeDataString(apiKey));

            var http = _httpClientFactory.CreateClient();
            // Timeout is set on this client instance only, limiting the feed request to 5 seconds.
            http.Timeout = TimeSpan.FromSeconds(5);

            try
            {
                using var resp = await http.GetAsync(url, ct);

                if (resp.StatusCode == HttpStatusCode.OK)
                    return TestConnectionResult.Success();

                return resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden
                    ? TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.BadApiKey")
                    : TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.HttpFail", (int)resp.StatusCode, resp.StatusCode.ToString());
            }
            catch (TaskCanceledException)
            {
                // Both the 5-second HttpClient timeout and cancellation through ct surface as
                // TaskCanceledException, so both are reported as RestTimeout.
                return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.RestTimeout");
            }
            catch (Exception ex)
            {
                return TestConnectionResult.Fail("Plugins.Shipping.Packeta.Connection.Exception", ex.GetType().Name, ex.Message);
            }
        }


        /// <summary>
        /// Builds the form model from the newest row for the order that is still LinkedToNopOrder,
        /// meaning not yet sent to Packeta. It returns null when there is no such row, no order or
        /// no customer. Contact details come from ShippingContactHelper, and stored dimensions are
        /// converted to millimetres for display. SavePacketaShipmentDataAsync converts them back to
        /// metres.
        /// </summary>
        public async Task<PacketaShipmentModel?> PrepareShipmentConfigurationModelAsync(int orderId)
        {
            var packetaOrder = await _packetaShipmentRepository.Table
                .Where(x => x.OrderId == orderId && x.Status == PacketaPickupStatus.LinkedToNopOrder)
                .OrderByDescending(x => x.CreatedOnUtc)
                .FirstOrDefaultAsync();

            if (packetaOrder == null)
                return null;

            // The store supplies the company name, and its numeric Id becomes the eshop id string.
            var store = await _storeContext.GetCurrentStoreAsync();

            var order = await _orderService.GetOrderByIdAsync(orderId);
            if (order == null)
                return null;

            var customer = await _customerService.GetCustomerByIdAsync(order.CustomerId);
            if (customer == null) return null;

            var contact = await ShippingContactHelper.ResolveAsync(order, customer, _addressService);
            var firstName = contact.FirstName;
            var lastName = contact.LastName;
            var phone = contact.Phone;
            var email = contact.Email;

            var dimsMm = ShippingDimensionHelper.ToMillimeters(new PackageDimensions
            {
                Height = packetaOrder.Height,
                Width = packetaOrder.Width,
                Length = packetaOrder.Length,
            });

            // The recipient name is a single space when both names are empty. Currency falls back
            // to the order's customer currency only when the stored value is null. Amounts are
            // rounded half to even, so 2.345 shows as 2.34 and 2.355 shows as 2.36.
            var model = new PacketaShipmentModel
            {
                OrderId = orderId,
                PacketaCompanyName = store.CompanyName,
                PacketaRecipientName = $"{firstName} {lastName}",
                PacketaPickupPointId = packetaOrder.PickupPointId,
                 PacketaPickupPointAddress = $"{packetaOrder.Street}, {packetaOrder.City}, {packetaOrder.Zip}",
                PacketaPhone = phone,
                PacketaEmail = email,
                PacketaEshopId = store.Id.ToString(),
                PacketaShippingPrice = Math.Round(packetaOrder.ShippingPrice, 2),
                PacketaCurrency = packetaOrder.Currency ?? order.CustomerCurrencyCode,
                PacketaUseCashOnDelivery = packetaOrder.UseCashOnDelivery,
                PacketaCashOnDeliveryAmount = Math.Round(packetaOrder.CashOnDeliveryAmount, 2),
                PacketaWeight = packetaOrder.Weight,
                PacketaSpecifyDimensions = packetaOrder.SpecifyDimensions,
                PacketaLength = dimsMm.Length,
                PacketaWidth = dimsMm.Width,
                PacketaHeight = dimsMm.Height,
                PacketaNote = packetaOrder.Note
            };

            return model;
        }

        /// <summary>
        /// Commas become dots so that "12,50" parses as 12.50 under the invariant culture. Null
        /// becomes "", which fails parsing and so gives 0. "1,234.5" turns into "1.234.5", which
        /// also fails and gives 0.
        /// </summary>
        internal static string NormalizeDecimal(string? input) => input?.Replace(',', '.') ?? "";

        /// <summary>
        /// Copies the Packeta form fields onto the newest row for the order, picked by Id and in
        /// any status. This differs from the preparing method, which filters on LinkedToNopOrder
        /// and sorts by CreatedOnUtc. When no row exists the parsed values are discarded.
        /// </summary>
        public async Task SavePacketaShipmentDataAsync(ShipmentModel model, IFormCollection form)
        {
            var packetaNote = form["PacketaNote"].FirstOrDefault();

            var currency = form["PacketaCurrency"].FirstOrDefault();

            var useCodRaw = form["PacketaUseCashOnDelivery"].FirstOrDefault();
            // Only the first posted value is read. A missing field or any text that bool.TryParse
            // rejects gives false.
            var useCod = bool.TryParse(useCodRaw, out var b) && b;

            var specifyDimsRaw = form["PacketaSpecifyDimensions"].FirstOrDefault();
            var specifyDims = bool.TryParse(specifyDimsRaw, out var b2) && b2;

            // NumberStyles.Any also accepts signs, a currency symbol and surrounding spaces, so
            // negative amounts pass through. Any value that fails to parse is saved as 0 and is
            // not rejected.
            var shippingPrice = decimal.TryParse(NormalizeDecimal(form["PacketaShippingPrice"].FirstOrDefault()), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var sp) ? sp : 0m;
            var codAmount = decimal.TryParse(NormalizeDecimal(form["PacketaCashOnDeliveryAmount"].FirstOrDefault()), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var cod) ? cod : 0m;
            var weight = decimal.TryParse(NormalizeDecimal(form["PacketaWeight"].FirstOrDefault()), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var w) ? w : 0m;

            var height = decimal.TryParse(NormalizeDecimal(form["PacketaHeight"].FirstOrDefault()), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var h) ? h : 0m;
            var width = decimal.TryParse(NormalizeDecimal(form["PacketaWidth"].FirstOrDefault()), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var wd) ? wd : 0m;
            var length = decimal.TryParse(NormalizeDecimal(form["PacketaLength"].FirstOrDefault()), System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var l) ? l : 0m;

            // All fields are parsed before this lookup, so a missing row costs only the parsing
            // work.
            var packetaShipment = await _packetaShipmentRepository.Table
                .Where(p => p.OrderId == model.OrderId)
                .OrderByDescending(s => s.Id)
                .FirstOrDefaultAsync();

            if (packetaShipment == null)
                return;

            // The form posts millimetres, which are stored as metres. Weight is stored as entered,
            // with no unit conversion.
            var dimsM = ShippingDimensionHelper.ToMeters(new PackageDimensions
            {
                Length = length,
                Width = width,
                Height = height,
            });

            // A missing PacketaNote or PacketaCurrency field overwrites the stored value with
            // null.
            packetaShipment.Note = packetaNote;
            packetaShipment.ShippingPrice = shippingPrice;
            packetaShipment.Currency = currency;
            packetaShipment.UseCashOnDelivery = useCod;
            packetaShipment.CashOnDeliveryAmount = codAmount;
            packetaShipment.Weight = weight;
            packetaShipment.SpecifyDimensions = specifyDims;
            packetaShipment.Height = dimsM.Height;
            packetaShipment.Width = dimsM.Width;
            packetaShipment.Length = dimsM.Length;

            await _packetaShipmentRepository.UpdateAsync(packetaShipment, true);
        }

        /// <summary>
        /// Goes from a nop shipment id to the newest Packeta row of its order that has passed the
        /// Created and LinkedToNopOrder statuses, then requests a single-label PDF. The shipment is
        /// checked before the settings, so ShipmentNotFound wins even when the plugin is
        /// unconfigured. Outcomes come back as a status on the result, and nothing is thrown.
        /// </summary>
        public async Task<PacketaLabelResult> GenerateLabelAsync(int shipmentId)
        {
            try
            {
                var store = await _storeContext.GetCurrentStoreAsync();
                var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

                var shipment = await _shipmentService.GetShipmentByIdAsync(shipmentId);
                if (shipment == null)
                {
                    return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.ShipmentNotFound
                    };
                }

                if (string.IsNullOrEmpty(settings.ApiUrl)
                    || string.IsNullOrEmpty(settings.ApiKey)
                    || string.IsNullOrEmpty(settings.ApiPassword))
                {
                     return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.MissingSettings
                    };
                }

                // Rows not yet submitted are excluded. Other statuses, Cancelled included, pass
                // this filter.
                var packetaShipment = await _packetaShipmentRepository.Table
                   .Where(s => s.OrderId == shipment.OrderId &&
                         s.Status != PacketaPickupStatus.Created &&
                         s.Status != PacketaPickupStatus.LinkedToNopOrder)
                   .OrderByDescending(s => s.Id)
                   .FirstOrDefaultAsync();

                if (packetaShipment == null)
                {
                    return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.PacketaShipmentNotFound
                    };
                }

                // A missing carrier id and a missing tracking number both report
                // PacketaShipmentNotFound, so the caller cannot tell them apart.
                if (string.IsNullOrEmpty(packetaShipment.CarrierShipmentId) || string.IsNullOrEmpty(shipment.TrackingNumber))
                {
                    return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.PacketaShipmentNotFound
                    };
                }

                // === Packeta  ===
                var binding = new BasicHttpsBinding
                {
                    MaxReceivedMessageSize = 2147483647,
                };
                
                // Default binding timeouts apply here, unlike the 60-second ones used for
                // cancelling. MaxReceivedMessageSize is int.MaxValue so that a large PDF reply is
                // not rejected for size.
                var endpoint = new EndpointAddress(settings.ApiUrl);
                var client = new PacketeryClient(binding, endpoint);
                string packetId = packetaShipment.CarrierShipmentId;
                // The configured label format is converted to the API's string form, and offset is
                // passed as 0.
                string format = settings.LabelFormat.ToPacketaApiString();
                uint offset = 0;

                var respLabels = await client.packetLabelPdfAsync(
                    apiPassword: settings.ApiPassword,
                    packetId: packetId,
                    format: format,
                    offset: offset
                );

                var pdfBytes = respLabels.packetLabelPdfResult;

                // The file name carries the carrier id, so packet id "123" gives
                // "PacketaPackage_123.pdf".
                return new PacketaLabelResult
                {
                    Status = PacketaLabelStatus.Ok,
                    PdfBytes = pdfBytes,
                    FileName = "PacketaPackage_" + packetaShipment.CarrierShipmentId + ".pdf"
                };
            }
            catch (Exception ex)
            {
                // Any failure, including a SOAP fault, is logged and returned as Error with the
                // exception message.
                await _logger.ErrorAsync("Packeta - Error generating packeta label", ex);

                return new PacketaLabelResult
                {
                    Status = PacketaLabelStatus.Error,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Requests one combined PDF for several carrier packet ids. The settings are checked
        /// before the list, so an unconfigured plugin reports MissingSettings even for an empty
        /// list. A null or empty list, or one holding only blank ids, reports
        /// PacketaShipmentNotFound.
        /// </summary>
        public async Task<PacketaLabelResult> GenerateLabelsByPacketIdsAsync(IList<string> packetIds)
        {
            try
            {
                var store = await _storeContext.GetCurrentStoreAsync();
                var settings = await _settingService.LoadSettingAsync<PacketaSettings>(store.Id);

                if (string.IsNullOrEmpty(settings.ApiUrl)
                    || string.IsNullOrEmpty(settings.ApiKey)
                    || string.IsNullOrEmpty(settings.ApiPassword))
                {
                    return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.MissingSettings
                    };
                }

                if (packetIds == null || packetIds.Count == 0)
                {
                    return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.PacketaShipmentNotFound
                    };
                }

                // Blank ids are dropped, the rest trimmed and duplicates removed ignoring case.
                // For example [" 42", "42", "", null] becomes ["42"].
                var trimmed = packetIds
                    .Where(pId => !string.IsNullOrWhiteSpace(pId))
                    .Select(pId => pId.Trim())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();

                if (trimmed.Length == 0)
                {
                    return new PacketaLabelResult
                    {
                        Status = PacketaLabelStatus.PacketaShipmentNotFound
                    };
                }

                var binding = new BasicHttpsBinding
                {
                    MaxReceivedMessageSize = 2147483647,
                };

                var endpoint = new EndpointAddress(settings.ApiUrl);
                var client = new PacketeryClient(binding, endpoint);

                string format = settings.LabelFormat.ToPacketaApiString();
                uint offset = 0;

                // All cleaned ids go in one request, so one failing id fails the whole batch
                // through the catch below.
                var resp = await client.packetsLabelsPdfAsync(
                    apiPassword: settings.ApiPassword,
                    packetIds: trimmed,
                    format: format,
                    offset: offset
                );

                var pdfBytes = resp.packetsLabelsPdfResult;

                // The name carries the UTC time to the second in yyyyMMdd_HHmmss form, so two
                // batches in the same second get the same file name.
                return new PacketaLabelResult
                {
                    Status = PacketaLabelStatus.Ok,
                    PdfBytes = pdfBytes,
                    FileName = $"PacketaPackages_{DateTime.UtcNow:yyyyMMdd_HHmmss}.pdf"
                };
            }
            catch (Exception ex)
            {
                // Errors are logged and returned with the exception message, the same way as the
                // single-label method.
                await _logger.ErrorAsync("Packeta - Error generating packeta labels (multi)", ex);

                return new PacketaLabelResult
                {
                    Status = PacketaLabelStatus.Error,
                    ErrorMessage = ex.Message
                };
            }
        }
    }
}
