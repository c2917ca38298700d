/*
 * Serves a POST endpoint that takes a JSON array of product names. It reports, for each name,
 * whether the current customer has bought a product with that name and the total quantity bought.
 * Guests without an email and inactive customers get false and 0 for every name. Counts are built
 * by walking all of the customer's orders and their items, loading each product and summing
 * quantities by product name. The result keeps the input order, including duplicate names.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Orders;
using Nop.Web.Controllers;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Controllers;

[AutoValidateAntiforgeryToken]
[Route("ElasticMarker")]
public class ElasticMarkerController : BasePublicController
{
    private readonly IWorkContext _workContext;
    private readonly IOrderService _orderService;
    private readonly IProductService _productService;

    public ElasticMarkerController(
        IWorkContext workContext,
        IOrderService orderService,
        IProductService productService)
    {
        _workContext = workContext;
        _orderService = orderService;
        _productService = productService;
    }
    
    [HttpPost("CheckPurchasedProducts")]
    [IgnoreAntiforgeryToken]
    public async Task<IActionResult> CheckPurchasedProducts([FromBody] List<string> productNames)
    {
        // A null or empty body returns an empty JSON array without loading the customer.
        if (productNames == null || !productNames.Any())
            return Json(new List<object>());

        var customer = await _workContext.GetCurrentCustomerAsync();
        // Order history is never searched here; every requested name is answered with purchased
        // false and count 0.
        if (customer == null || string.IsNullOrEmpty(customer.Email) || !customer.Active)
        {
            return Json(productNames.Select(n => new { productName = n, purchased = false, count = 0 }));
        }

        // Names are compared ordinally and case-insensitively, so "Mug" and "mug" share one count.
        var purchasedCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        // int.MaxValue as page size pulls every matching order into a single page.
        var customerOrders = await _orderService.SearchOrdersAsync(
            customerId: customer.Id,
            pageSize: int.MaxValue
        );

        foreach (var order in customerOrders)
        {
            var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
            foreach (var item in orderItems)
            {
                // The product is loaded once per order item, and items whose product is not found
                // are skipped.
                var product = await _productService.GetProductByIdAsync(item.ProductId);
                if (product == null)
                    continue;

                // Quantities for products sharing a name are added together, e.g. items of 2 and 3
                // give 5.
                if (purchasedCounts.ContainsKey(product.Name))
                    purchasedCounts[product.Name] += item.Quantity;
                else
                    purchasedCounts[product.Name] = item.Quantity;
            }
        }

        // A name the customer never bought gets purchased false and count 0.
        var result = productNames.Select(name => new
        {
            productName = name,
            purchased = purchasedCounts.ContainsKey(name),
            count = purchasedCounts.TryGetValue(name, out var c) ? c : 0
        });

        return Json(result);
    }
}
