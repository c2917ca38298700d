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
}

public partial class OrderService : IOrderService
{
    private readonly IRepository<Order> _orderRepository;
    private readonly IRepository<OrderItem> _orderItemRepository;

    public OrderService(IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository)
    {
        _orderRepository = orderRepository;
        _orderItemRepository = orderItemRepository;
    }

    public virtual Task<Order> GetOrderByIdAsync(int orderId) => _orderRepository.GetByIdAsync(orderId);

    public virtual Task<Order> GetOrderByCustomOrderNumberAsync(string customOrderNumber)
    {
        if (string.IsNullOrEmpty(customOrderNumber))
            return Task.FromResult<Order>(null!);
        return Task.FromResult(_orderRepository.Table.FirstOrDefault(o => o.CustomOrderNumber == customOrderNumber)!);
    }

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

    public virtual Task<IList<OrderItem>> GetOrderItemsAsync(int orderId, bool? isNotReturnable = null, bool? isShipEnabled = null, int vendorId = 0) =>
        _orderItemRepository.GetAllAsync(query => query.Where(i => i.OrderId == orderId).OrderBy(i => i.Id));
}

public interface IShoppingCartService
{
    Task<IList<ShoppingCartItem>> GetShoppingCartAsync(Nop.Core.Domain.Customers.Customer customer, ShoppingCartType? shoppingCartType = null, int storeId = 0, int? productId = null);
    Task<IList<string>> AddToCartAsync(Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Catalog.Product product, ShoppingCartType shoppingCartType, int storeId, int quantity = 1);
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
    /// Adds the product, or raises the quantity of the item that holds it already.
    /// </summary>
    public virtual async Task<IList<string>> AddToCartAsync(Nop.Core.Domain.Customers.Customer customer, Nop.Core.Domain.Catalog.Product product, ShoppingCartType shoppingCartType, int storeId, int quantity = 1)
    {
        var warnings = new List<string>();
        if (product == null || product.Deleted || !product.Published)
        {
            warnings.Add("The product is not available.");
            return warnings;
        }
        var item = (await GetShoppingCartAsync(customer, shoppingCartType, storeId, product.Id)).FirstOrDefault();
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
                Quantity = quantity, CreatedOnUtc = DateTime.UtcNow, UpdatedOnUtc = DateTime.UtcNow
            });
        return warnings;
    }
}
