// Stand-in for the shop host's order service.
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Data;

namespace Nop.Services.Orders;

public interface IOrderService
{
    Task<Order> GetOrderByIdAsync(int orderId);
    Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber);
    Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0, int affiliateId = 0,
        int warehouseId = 0, int billingCountryId = 0, string? paymentMethodSystemName = null, DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null, List<int>? osIds = null, List<int>? psIds = null, List<int>? ssIds = null, string? billingPhone = null,
        string? billingEmail = null, string? billingLastName = "", string? orderNotes = null, int pageIndex = 0, int pageSize = int.MaxValue,
        bool getOnlyTotalCount = false);
    Task UpdateOrderAsync(Order order);
    Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null, bool? isShipEnabled = null, int vendorId = 0);
    Task<Nop.Core.Domain.Catalog.Product> GetProductByOrderItemIdAsync(int orderItemId);
}

public partial class OrderService : IOrderService
{
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<Nop.Core.Domain.Catalog.Product> _productRepository;

    public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository,
        IRepository<Nop.Core.Domain.Catalog.Product> productRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _productRepository = productRepository;
    }

    public virtual Task<Order> GetOrderByIdAsync(int orderId) => _orderRepository.GetByIdAsync(orderId);

    public virtual Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber)
    {
        if (string.IsNullOrEmpty(customOrderNumber))
            return Task.FromResult<Order>(null!);
        return Task.FromResult(_orderRepository.Table.FirstOrDefault(o => o.CustomOrderNumber == customOrderNumber)!);
    }

    /// <summary>
    /// Filters only on store, customer, product, payment method, creation dates and the three
    /// status lists. nopCommerce's search also filters by vendor, affiliate, warehouse, billing
    /// country, phone, email, last name and order notes, which this stub ignores. Its
    /// getOnlyTotalCount skips loading the orders, while this stub loads them all.
    /// </summary>
    public virtual Task<IPagedList<Order>> SearchOrdersAsync(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0, int affiliateId = 0,
        int warehouseId = 0, int billingCountryId = 0, string? paymentMethodSystemName = null, DateTime? createdFromUtc = null,
        DateTime? createdToUtc = null, List<int>? osIds = null, List<int>? psIds = null, List<int>? ssIds = null, string? billingPhone = null,
        string? billingEmail = null, string? billingLastName = "", string? orderNotes = null, int pageIndex = 0, int pageSize = int.MaxValue,
        bool getOnlyTotalCount = false)
    {
        var withProduct = productId > 0
            ? _orderItemRepository.Table.Where(i => i.ProductId == productId).Select(i => i.OrderId).ToHashSet()
            : null;
        var orders = _orderRepository.Table
            .Where(o => !o.Deleted && (storeId == 0 || o.StoreId == storeId) && (customerId == 0 || o.CustomerId == customerId) &&
                        (withProduct == null || withProduct.Contains(o.Id)) &&
                        (string.IsNullOrEmpty(paymentMethodSystemName) || o.PaymentMethodSystemName == paymentMethodSystemName) &&
                        (createdFromUtc == null || o.CreatedOnUtc >= createdFromUtc) && (createdToUtc == null || o.CreatedOnUtc <= createdToUtc) &&
                        (osIds == null || !osIds.Any() || osIds.Contains(o.OrderStatusId)) &&
                        (psIds == null || !psIds.Any() || psIds.Contains(o.PaymentStatusId)) &&
                        (ssIds == null || !ssIds.Any() || ssIds.Contains(o.ShippingStatusId)))
            .OrderByDescending(o => o.CreatedOnUtc)
            .ToList();
        return Task.FromResult<IPagedList<Order>>(new PagedList<Order>(orders, pageIndex, pageSize));
    }

    public virtual Task UpdateOrderAsync(Order order) => _orderRepository.UpdateAsync(order);

    /// <summary>
    /// isNotReturnable, isShipEnabled and vendorId are ignored, so every item of the order comes
    /// back; nopCommerce filters on each of them when given.
    /// </summary>
    public virtual Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null, bool? isShipEnabled = null, int vendorId = 0) =>
        _orderItemRepository.GetAllAsync(query => query.Where(i => i.OrderId == orderId).OrderBy(i => i.Id));

    public virtual async Task<Nop.Core.Domain.Catalog.Product> GetProductByOrderItemIdAsync(int orderItemId)
    {
        var item = await _orderItemRepository.GetByIdAsync(orderItemId);
        return item == null ? null! : await _productRepository.GetByIdAsync(item.ProductId);
    }
}

public interface IShoppingCartService
{
    Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Nop.Core.Domain.Customers.Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null);
    Task<IList<string>> AddToCartAsync(Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Catalog.Product product, ShoppingCartType shoppingCartType, int storeId, string attributesXml = null, int quantity = 1);
}

public partial class ShoppingCartService : IShoppingCartService
{
    private readonly IRepository<ShoppingCartItem> _sciRepository;

    public ShoppingCartService(IRepository<ShoppingCartItem> sciRepository)
    {
        _sciRepository = sciRepository;
    }

    public virtual Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Nop.Core.Domain.Customers.Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null)
    {
        return _sciRepository.GetAllAsync(query => query.Where(i => i.CustomerId == customer.Id &&
            (shoppingCartType == null || i.ShoppingCartTypeId == (int)shoppingCartType) &&
            (storeId == 0 || i.StoreId == storeId) && (productId == null || i.ProductId == productId)).OrderBy(i => i.Id));
    }

    /// <summary>
    /// Adds the product with the chosen attributes, or raises the quantity of the item that holds
    /// it with the same attributes already.
    /// </summary>
    public virtual async Task<IList<string>> AddToCartAsync(Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Catalog.Product product, ShoppingCartType shoppingCartType, int storeId, string attributesXml = null, int quantity = 1)
    {
        var warnings = new List<string>();
        // Only a missing, deleted or unpublished product is refused, with a fixed English message.
        // nopCommerce's AddToCartAsync runs its full item checks, such as stock, quantity limits
        // and required attributes, and localizes its warnings.
        if (product == null || product.Deleted || !product.Published)
        {
            warnings.Add("The product is not available.");
            return warnings;
        }
        // The existing item is matched by exact string equality of the attribute XML. nopCommerce
        // compares the parsed attributes, so equal selections written differently match there but
        // not here.
        var item = (await GetShoppingCartAsync(customer, shoppingCartType, storeId, product.Id)).FirstOrDefault(i => (i.AttributesXml ?? "") == (attributesXml ?? ""));
        if (item != null)
        {
            item.Quantity += quantity;
            item.UpdatedOnUtc = DateTime.UtcNow;
            await _sciRepository.UpdateAsync(item);
        }
        else
            await _sciRepository.InsertAsync(new ShoppingCartItem
            {
                CustomerId = customer.Id, ProductId = product.Id, StoreId = storeId, ShoppingCartType = shoppingCartType,
                AttributesXml = attributesXml, Quantity = quantity, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
            });
        return warnings;
    }
}

public partial class PlaceOrderResult
{
    public IList<string> Errors { get; set; } = new List<string>();
    public bool Success => !Errors.Any();
    public Order PlacedOrder { get; set; }

    public void AddError(string error) => Errors.Add(error);
}

public interface IOrderProcessingService
{
    Task<PlaceOrderResult> PlaceOrderAsync(Nop.Services.Payments.ProcessPaymentRequest processPaymentRequest);
    Task MarkOrderAsPaidAsync(Order order);
}

/// <summary>
/// Places an order from the customer's cart and the choices made at checkout, and marks orders paid.
/// </summary>
public partial class OrderProcessingService : IOrderProcessingService
{
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;
    private readonly IRepository<ShoppingCartItem> _sciRepository;
    private readonly IRepository<Nop.Core.Domain.Catalog.Product> _productRepository;
    private readonly IRepository<Nop.Core.Domain.Common.Address> _addressRepository;
    private readonly IRepository<Nop.Core.Domain.Directory.Country> _countryRepository;
    private readonly Nop.Services.Customers.ICustomerService _customerService;
    private readonly Nop.Services.Common.IGenericAttributeService _genericAttributeService;
    private readonly Nop.Services.Payments.IPaymentPluginManager _paymentPluginManager;
    private readonly Nop.Services.Payments.IPaymentService _paymentService;
    private readonly Nop.Core.Events.IEventPublisher _eventPublisher;
    private readonly IWorkContext _workContext;
    private readonly Nop.Services.Messages.IWorkflowMessageService _workflowMessageService;
    private readonly Nop.Services.Catalog.IPriceCalculationService _priceCalculationService;
    private readonly Nop.Services.Stores.IStoreService _storeService;
    private readonly Nop.Services.Catalog.IProductAttributeFormatter _productAttributeFormatter;

    public OrderProcessingService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository,
        IRepository<ShoppingCartItem> sciRepository, IRepository<Nop.Core.Domain.Catalog.Product> productRepository,
        IRepository<Nop.Core.Domain.Common.Address> addressRepository, IRepository<Nop.Core.Domain.Directory.Country> countryRepository,
        Nop.Services.Customers.ICustomerService customerService, Nop.Services.Common.IGenericAttributeService genericAttributeService,
        Nop.Services.Payments.IPaymentPluginManager paymentPluginManager, Nop.Services.Payments.IPaymentService paymentService,
        Nop.Core.Events.IEventPublisher eventPublisher, IWorkContext workContext, Nop.Services.Messages.IWorkflowMessageService workflowMessageService,
        Nop.Services.Catalog.IPriceCalculationService priceCalculationService, Nop.Services.Stores.IStoreService storeService,
        Nop.Services.Catalog.IProductAttributeFormatter productAttributeFormatter)
    {
        _productAttributeFormatter = productAttributeFormatter;
        _priceCalculationService = priceCalculationService;
        _storeService = storeService;
        _workflowMessageService = workflowMessageService;
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
        _sciRepository = sciRepository;
        _productRepository = productRepository;
        _addressRepository = addressRepository;
        _countryRepository = countryRepository;
        _customerService = customerService;
        _genericAttributeService = genericAttributeService;
        _paymentPluginManager = paymentPluginManager;
        _paymentService = paymentService;
        _eventPublisher = eventPublisher;
        _workContext = workContext;
    }

    public virtual async Task<PlaceOrderResult> PlaceOrderAsync(Nop.Services.Payments.ProcessPaymentRequest processPaymentRequest)
    {
        var result = new PlaceOrderResult();
        var customer = await _customerService.GetCustomerByIdAsync(processPaymentRequest.CustomerId);
        var cart = _sciRepository.Table.Where(i => i.CustomerId == customer.Id && i.StoreId == processPaymentRequest.StoreId &&
            i.ShoppingCartTypeId == (int)ShoppingCartType.ShoppingCart).ToList();
        if (!cart.Any())
        {
            result.AddError("Your cart is empty.");
            return result;
        }
        if (customer.BillingAddressId == null)
        {
            result.AddError("Billing address is not provided.");
            return result;
        }
        var shippingOption = await _genericAttributeService.GetAttributeAsync<Nop.Core.Domain.Shipping.ShippingOption>(customer,
            Nop.Core.Domain.Customers.NopCustomerDefaults.SelectedShippingOptionAttribute, processPaymentRequest.StoreId);
        if (shippingOption == null)
        {
            result.AddError("Shipping method is not selected.");
            return result;
        }
        var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(processPaymentRequest.PaymentMethodSystemName);
        if (paymentMethod == null)
        {
            result.AddError("Payment method is not selected.");
            return result;
        }

        // Prices include 21 % VAT.
        const decimal vat = 1.21m;
        var products = cart.Select(i => _productRepository.Table.First(p => p.Id == i.ProductId)).ToList();
        // Each line at the price the host's price calculation gives the customer.
        var store = await _storeService.GetStoreByIdAsync(processPaymentRequest.StoreId);
        var unitPrices = new List<decimal>();
        foreach (var product in products)
            unitPrices.Add((await _priceCalculationService.GetFinalPriceAsync(product, customer, store)).finalPrice);
        // nopCommerce's total also applies discounts, gift cards, reward points and its tax
        // service. Here the total is only the summed line prices plus the shipping rate and the
        // payment fee, and every tax-exclusive figure below is the inclusive one divided by one
        // fixed rate.
        var subtotal = cart.Zip(unitPrices).Sum(x => x.Second * x.First.Quantity);
        var paymentFee = await paymentMethod.GetAdditionalHandlingFeeAsync(cart);
        processPaymentRequest.OrderTotal = subtotal + shippingOption.Rate + paymentFee;
        if (processPaymentRequest.OrderGuid == Guid.Empty)
            processPaymentRequest.OrderGuid = Guid.NewGuid();
        var payment = await paymentMethod.ProcessPaymentAsync(processPaymentRequest);
        if (!payment.Success)
        {
            foreach (var error in payment.Errors)
                result.AddError(error);
            return result;
        }

        int? pickupAddressId = null;
        var pickupPoint = shippingOption.IsPickupInStore
            ? await _genericAttributeService.GetAttributeAsync<Nop.Core.Domain.Shipping.PickupPoint>(customer,
                Nop.Core.Domain.Customers.NopCustomerDefaults.SelectedPickupPointAttribute, processPaymentRequest.StoreId)
            : null;
        if (pickupPoint != null)
        {
            var pickupAddress = new Nop.Core.Domain.Common.Address
            {
                Address1 = pickupPoint.Address, City = pickupPoint.City, ZipPostalCode = pickupPoint.ZipPostalCode,
                CountryId = _countryRepository.Table.FirstOrDefault(c => c.TwoLetterIsoCode == pickupPoint.CountryCode)?.Id,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _addressRepository.InsertAsync(pickupAddress);
            pickupAddressId = pickupAddress.Id;
        }

        var language = await _workContext.GetWorkingLanguageAsync();
        var currency = await _workContext.GetWorkingCurrencyAsync();
        // PaymentStatus is always Pending here. nopCommerce takes it from the payment plugin's
        // result and, when that result says paid, runs its paid processing at once.
        var order = new Order
        {
            OrderGuid = processPaymentRequest.OrderGuid,
            StoreId = processPaymentRequest.StoreId,
            CustomerId = customer.Id,
            BillingAddressId = customer.BillingAddressId.Value,
            ShippingAddressId = pickupPoint == null ? customer.ShippingAddressId : null,
            PickupAddressId = pickupAddressId,
            OrderStatus = OrderStatus.Pending,
            PaymentStatus = Nop.Core.Domain.Payments.PaymentStatus.Pending,
            ShippingStatus = Nop.Core.Domain.Shipping.ShippingStatus.NotYetShipped,
            PaymentMethodSystemName = processPaymentRequest.PaymentMethodSystemName,
            CustomerCurrencyCode = currency?.CurrencyCode ?? "CZK",
            CurrencyRate = currency?.Rate ?? 1,
            CustomerLanguageId = language?.Id ?? 0,
            OrderSubtotalInclTax = subtotal,
            OrderSubtotalExclTax = Math.Round(subtotal / vat, 2),
            OrderShippingInclTax = shippingOption.Rate,
            OrderShippingExclTax = Math.Round(shippingOption.Rate / vat, 2),
            PaymentMethodAdditionalFeeInclTax = paymentFee,
            PaymentMethodAdditionalFeeExclTax = Math.Round(paymentFee / vat, 2),
            OrderTotal = processPaymentRequest.OrderTotal,
            OrderTax = processPaymentRequest.OrderTotal - Math.Round(processPaymentRequest.OrderTotal / vat, 2),
            ShippingMethod = shippingOption.Name,
            ShippingRateComputationMethodSystemName = shippingOption.ShippingRateComputationMethodSystemName,
            CustomValuesXml = _paymentService.SerializeCustomValues(processPaymentRequest),
            CreatedOnUtc = DateTime.UtcNow
        };
        await _orderRepository.InsertAsync(order, false);
        // nopCommerce builds the custom order number from the mask in its order settings when one
        // is set; this stub always uses the database id.
        order.CustomOrderNumber = order.Id.ToString();
        await _orderRepository.UpdateAsync(order, false);

        foreach (var (item, product, price) in cart.Zip(products, unitPrices))
        {
            await _orderItemRepository.InsertAsync(new OrderItem
            {
                OrderId = order.Id, ProductId = product.Id, Quantity = item.Quantity,
                AttributesXml = item.AttributesXml, AttributeDescription = await _productAttributeFormatter.FormatAttributesAsync(product, item.AttributesXml),
                UnitPriceInclTax = price, UnitPriceExclTax = Math.Round(price / vat, 2),
                PriceInclTax = price * item.Quantity, PriceExclTax = Math.Round(price * item.Quantity / vat, 2),
                ItemWeight = product.Weight
            });
            await _sciRepository.DeleteAsync(item);
        }

        await _eventPublisher.PublishAsync(new OrderPlacedEvent(order));
        await _workflowMessageService.SendOrderPlacedCustomerNotificationAsync(order, order.CustomerLanguageId);
        result.PlacedOrder = order;
        return result;
    }

    public virtual async Task MarkOrderAsPaidAsync(Order order)
    {
        // nopCommerce first checks that the order may be marked paid and throws if not, for
        // example on a cancelled or already paid order. It then adds an order note, publishes an
        // order-paid event and sends paid notifications. This stub sets the status without checks
        // and raises only the status-change event.
        order.PaymentStatus = Nop.Core.Domain.Payments.PaymentStatus.Paid;
        order.PaidDateUtc = DateTime.UtcNow;
        var previous = order.OrderStatus;
        if (order.OrderStatus == OrderStatus.Pending)
            order.OrderStatus = OrderStatus.Processing;
        await _orderRepository.UpdateAsync(order);
        if (previous != order.OrderStatus)
            await _eventPublisher.PublishAsync(new OrderStatusChangedEvent(order, previous));
    }
}

/// <summary>
/// Order totals of the host; the parts name it in constructors only.
/// </summary>
public interface IOrderTotalCalculationService
{
}

public partial class OrderTotalCalculationService : IOrderTotalCalculationService
{
}

/// <summary>
/// Reward points of the host; the parts name it in constructors only.
/// </summary>
public interface IRewardPointService
{
}

public partial class RewardPointService : IRewardPointService
{
}
