using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;

public class ElasticMarkerService : IElasticMarkerService
{
    private readonly IWorkContext _workContext;
    private readonly IOrderService _orderService;
    private readonly IProductService _productService;

    public ElasticMarkerService(
        IWorkContext workContext,
        IOrderService orderService,
        IProductService productService)
    {
        _workContext = workContext;
        _orderService = orderService;
        _productService = productService;
    }

    /// <summary>
    /// Bulk-check: for each product 'name', returns whether the current customer
    /// has purchased it, and how many times they've bought it (sum of quantity).
    /// </summary>
    public async Task<IEnumerable<object>> CheckPurchasedProductsAsync(List<string> names)
    {
        // A null or empty list returns an empty result before the customer or any order is loaded.
        if (names == null || !names.Any())
        {
            return new List<object>();
        }

        var customer = await _workContext.GetCurrentCustomerAsync();

        // If not logged in or not an active customer, return count=0 for each item
        if (customer == null || string.IsNullOrEmpty(customer.Email) || !customer.Active)
        {
            return names.Select(n => new { name = n, purchased = false, count = 0 });
        }

        // purchasedCounts[productName] = totalQuantity
        var purchasedCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // 1) Search all orders for this customer, no status/date/billing/shipping filters:
        var customerOrders = await _orderService.SearchOrdersAsync(
            storeId: 0,
            vendorId: 0,
            customerId: customer.Id,
            productId: 0,
            affiliateId: 0,
            warehouseId: 0,
            billingCountryId: 0,
            paymentMethodSystemName: null,
            createdFromUtc: null,
            createdToUtc: null,
            osIds: null,     // ← no status filter
            psIds: null,     // ← no payment status filter
            ssIds: null,     // ← no shipping status filter
            billingPhone: null,
            billingEmail: null,
            billingLastName: "",
            orderNotes: null,
            pageIndex: 0,
            pageSize: int.MaxValue,
            getOnlyTotalCount: false
        );

        // 2) Build purchasedCounts from each order’s items
        foreach (var order in customerOrders)
        {
            var items = await _orderService.GetOrderItemsAsync(
                order.Id,
                isNotReturnable: null,
                isShipEnabled: null,
                vendorId: 0
            );

            foreach (var item in items)
            {
                // Items are grouped by the current product name, so a renamed product counts under
                // its new name, and two products with one name are added together.
                var product = await _productService.GetProductByIdAsync(item.ProductId);
                if (product is null)
                {
                    continue;
                }

                // The count is the total Quantity over all items, so one order of 3 and another of
                // 2 give 5.
                if (purchasedCounts.ContainsKey(product.Name))
                {
                    purchasedCounts[product.Name] += item.Quantity;
                }
                else
                {
                    purchasedCounts[product.Name] = item.Quantity;
                }
            }
        }

        // 3) Produce a result per requested product-name
        return names.Select(name => new
        {
            name,
            purchased = purchasedCounts.ContainsKey(name),
            count = purchasedCounts.TryGetValue(name, out var qty) ? qty : 0
        });
    }
}
