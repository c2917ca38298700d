// The storefront checkout, step by step as the host has it: billing address, shipping address,
// shipping method, payment method, confirm, completed. The models come from the checkout model
// factory, which parts may replace.
using System.Xml.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Web.Factories;
using Nop.Web.Models.Checkout;
using Nop.Web.Models.Common;

namespace Nop.Host.Controllers;

[Authorize]
public class CheckoutController : Controller
{
    private readonly ICheckoutModelFactory _checkoutModelFactory;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly ICustomerService _customerService;
    private readonly IAddressService _addressService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IOrderProcessingService _orderProcessingService;
    private readonly IOrderService _orderService;
    private readonly IPaymentPluginManager _paymentPluginManager;
    private readonly IRepository<AddressAttribute> _addressAttributeRepository;

    public CheckoutController(ICheckoutModelFactory checkoutModelFactory, IWorkContext workContext, IStoreContext storeContext,
        IShoppingCartService shoppingCartService, ICustomerService customerService, IAddressService addressService,
        IGenericAttributeService genericAttributeService, IOrderProcessingService orderProcessingService, IOrderService orderService,
        IPaymentPluginManager paymentPluginManager, IRepository<AddressAttribute> addressAttributeRepository)
    {
        _checkoutModelFactory = checkoutModelFactory;
        _workContext = workContext;
        _storeContext = storeContext;
        _shoppingCartService = shoppingCartService;
        _customerService = customerService;
        _addressService = addressService;
        _genericAttributeService = genericAttributeService;
        _orderProcessingService = orderProcessingService;
        _orderService = orderService;
        _paymentPluginManager = paymentPluginManager;
        _addressAttributeRepository = addressAttributeRepository;
    }

    private async Task<(Customer Customer, int StoreId, IList<ShoppingCartItem> Cart)> CartAsync()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var store = await _storeContext.GetCurrentStoreAsync();
        return (customer, store.Id, await _shoppingCartService.GetShoppingCartAsync(customer, ShoppingCartType.ShoppingCart, store.Id));
    }

    /// <summary>
    /// The posted values of the address attributes (address_attribute_{id}), as the shop's attribute XML.
    /// </summary>
    private string? PostedAddressAttributes()
    {
        var root = new XElement("Attributes");
        foreach (var attribute in _addressAttributeRepository.Table.ToList())
        {
            var value = Request.Form[$"address_attribute_{attribute.Id}"].ToString();
            if (!string.IsNullOrWhiteSpace(value))
                root.Add(new XElement(nameof(AddressAttribute), new XAttribute("ID", attribute.Id),
                    new XElement(nameof(AddressAttribute) + "Value", new XElement("Value", value.Trim()))));
        }
        return root.HasElements ? root.ToString(SaveOptions.DisableFormatting) : null;
    }

    private async Task<Address> SaveNewAddressAsync(Customer customer, AddressModel model)
    {
        var address = new Address
        {
            FirstName = model.FirstName, LastName = model.LastName, Email = model.Email, Company = model.Company,
            CountryId = model.CountryId, StateProvinceId = model.StateProvinceId, City = model.City, Address1 = model.Address1,
            Address2 = model.Address2, ZipPostalCode = model.ZipPostalCode, PhoneNumber = model.PhoneNumber,
            CustomAttributes = PostedAddressAttributes()!, CreatedOnUtc = DateTime.UtcNow
        };
        await _addressService.InsertAddressAsync(address);
        await _customerService.InsertCustomerAddressAsync(customer, address);
        return address;
    }

    /// <summary>
    /// Goes straight to the billing step; nopCommerce first checks the cart and its warnings and
    /// may send the customer to one-page checkout.
    /// </summary>
    [HttpGet("checkout")]
    public IActionResult Index() => Redirect("/checkout/billingaddress");

    [HttpGet("checkout/billingaddress")]
    public async Task<IActionResult> BillingAddress()
    {
        var (_, _, cart) = await CartAsync();
        if (!cart.Any())
            return Redirect("/cart");
        var model = new CheckoutBillingAddressModel();
        await _checkoutModelFactory.PrepareBillingAddressModelAsync(model, cart, prePopulateNewAddressWithCustomerFields: true);
        return View(model);
    }

    [HttpPost("checkout/billingaddress")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> NewBillingAddress(CheckoutBillingAddressModel model)
    {
        var (customer, _, _) = await CartAsync();
        var address = await SaveNewAddressAsync(customer, model.BillingNewAddress);
        customer.BillingAddressId = address.Id;
        await _customerService.UpdateCustomerAsync(customer);
        return Redirect("/checkout/shippingaddress");
    }

    [HttpPost("checkout/selectbillingaddress")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SelectBillingAddress(int addressId)
    {
        var (customer, _, _) = await CartAsync();
        if ((await _customerService.GetAddressesByCustomerIdAsync(customer.Id)).All(a => a.Id != addressId))
            return Redirect("/checkout/billingaddress");
        customer.BillingAddressId = addressId;
        await _customerService.UpdateCustomerAsync(customer);
        return Redirect("/checkout/shippingaddress");
    }

    [HttpGet("checkout/shippingaddress")]
    public async Task<IActionResult> ShippingAddress()
    {
        var (_, _, cart) = await CartAsync();
        if (!cart.Any())
            return Redirect("/cart");
        var model = new CheckoutShippingAddressModel();
        await _checkoutModelFactory.PrepareShippingAddressModelAsync(model, cart, prePopulateNewAddressWithCustomerFields: true);
        return View(model);
    }

    [HttpPost("checkout/shippingaddress")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> NewShippingAddress(CheckoutShippingAddressModel model)
    {
        var (customer, _, _) = await CartAsync();
        var address = await SaveNewAddressAsync(customer, model.ShippingNewAddress);
        customer.ShippingAddressId = address.Id;
        await _customerService.UpdateCustomerAsync(customer);
        return Redirect("/checkout/shippingmethod");
    }

    [HttpPost("checkout/selectshippingaddress")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SelectShippingAddress(int addressId)
    {
        var (customer, _, _) = await CartAsync();
        if ((await _customerService.GetAddressesByCustomerIdAsync(customer.Id)).All(a => a.Id != addressId))
            return Redirect("/checkout/shippingaddress");
        customer.ShippingAddressId = addressId;
        await _customerService.UpdateCustomerAsync(customer);
        return Redirect("/checkout/shippingmethod");
    }

    [HttpGet("checkout/shippingmethod", Name = "CheckoutShippingMethod")]
    public async Task<IActionResult> ShippingMethod()
    {
        var (customer, _, cart) = await CartAsync();
        if (!cart.Any())
            return Redirect("/cart");
        var address = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId ?? 0);
        if (address == null)
            return Redirect("/checkout/shippingaddress");
        return View(await _checkoutModelFactory.PrepareShippingMethodModelAsync(cart, address));
    }

    /// <summary>
    /// Saves the chosen option, posted as "{Name}___{SystemName}".
    /// </summary>
    [HttpPost("checkout/shippingmethod")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SelectShippingMethod(string shippingoption)
    {
        var (customer, storeId, cart) = await CartAsync();
        var parts = (shippingoption ?? string.Empty).Split("___", 2);
        var address = await _addressService.GetAddressByIdAsync(customer.ShippingAddressId ?? 0);
        if (parts.Length != 2 || address == null)
            return Redirect("/checkout/shippingmethod");
        // Recomputes the options to find the chosen one; nopCommerce first looks in the options it
        // cached for the customer when the step was shown, and computes them afresh only if none
        // are cached.
        var model = await _checkoutModelFactory.PrepareShippingMethodModelAsync(cart, address);
        var option = model.ShippingMethods.FirstOrDefault(m => m.Name == parts[0] && m.ShippingRateComputationMethodSystemName == parts[1])?.ShippingOption;
        if (option == null)
            return Redirect("/checkout/shippingmethod");
        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, option, storeId);
        return Redirect("/checkout/paymentmethod");
    }

    [HttpGet("checkout/paymentmethod")]
    public async Task<IActionResult> PaymentMethod()
    {
        var (customer, _, cart) = await CartAsync();
        if (!cart.Any())
            return Redirect("/cart");
        var billing = await _addressService.GetAddressByIdAsync(customer.BillingAddressId ?? 0);
        return View(await _checkoutModelFactory.PreparePaymentMethodModelAsync(cart, billing?.CountryId ?? 0));
    }

    [HttpPost("checkout/paymentmethod")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SelectPaymentMethod(string paymentmethod)
    {
        var (customer, storeId, cart) = await CartAsync();
        var billing = await _addressService.GetAddressByIdAsync(customer.BillingAddressId ?? 0);
        var model = await _checkoutModelFactory.PreparePaymentMethodModelAsync(cart, billing?.CountryId ?? 0);
        if (model.PaymentMethods.All(m => m.PaymentMethodSystemName != paymentmethod))
            return Redirect("/checkout/paymentmethod");
        await _genericAttributeService.SaveAttributeAsync(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, paymentmethod, storeId);
        var method = await _paymentPluginManager.LoadPluginBySystemNameAsync(paymentmethod);
        return Redirect(method.SkipPaymentInfo ? "/checkout/confirm" : "/checkout/paymentinfo");
    }

    /// <summary>
    /// The chosen payment method's own view, unless the method skips it.
    /// </summary>
    [HttpGet("checkout/paymentinfo")]
    public async Task<IActionResult> PaymentInfo()
    {
        var (customer, storeId, _) = await CartAsync();
        var method = await _paymentPluginManager.LoadPluginBySystemNameAsync(
            await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, storeId));
        // Only shows the method's component, and nothing here accepts its post; in nopCommerce
        // that post is validated with the plugin's ValidatePaymentFormAsync, and its
        // GetPaymentInfoAsync result is kept in the session for placing the order.
        return method == null ? Redirect("/checkout/paymentmethod") : View(method.GetPublicViewComponent());
    }

    [HttpGet("checkout/confirm")]
    public async Task<IActionResult> Confirm()
    {
        var (customer, storeId, cart) = await CartAsync();
        if (!cart.Any())
            return Redirect("/cart");
        ViewData["ShippingOption"] = await _genericAttributeService.GetAttributeAsync<ShippingOption>(customer, NopCustomerDefaults.SelectedShippingOptionAttribute, storeId);
        ViewData["PaymentMethod"] = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, storeId);
        return View(cart);
    }

    [HttpPost("checkout/confirm")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ConfirmOrder()
    {
        var (customer, storeId, _) = await CartAsync();
        // The request carries only the store, the customer and the method; nopCommerce starts from
        // the payment info kept in the session by the payment-info step and generates the order
        // GUID before placing the order.
        var request = new ProcessPaymentRequest
        {
            StoreId = storeId,
            CustomerId = customer.Id,
            PaymentMethodSystemName = await _genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.SelectedPaymentMethodAttribute, storeId)
        };
        var result = await _orderProcessingService.PlaceOrderAsync(request);
        if (!result.Success)
        {
            TempData["CheckoutErrors"] = string.Join(" ", result.Errors);
            return Redirect("/checkout/confirm");
        }

        // Calls the plugin directly and treats any 3xx status or Location header as a redirect
        // already made; nopCommerce goes through its payment service, also detects a form post
        // written by the method, and then shows a redirect message.
        var paymentMethod = await _paymentPluginManager.LoadPluginBySystemNameAsync(result.PlacedOrder.PaymentMethodSystemName);
        await paymentMethod.PostProcessPaymentAsync(new PostProcessPaymentRequest { Order = result.PlacedOrder });
        // A payment method that sends the customer on (to a gateway) has set the redirect already.
        if (Response.StatusCode is >= 300 and < 400 || !string.IsNullOrEmpty(Response.Headers.Location))
            return new EmptyResult();
        return Redirect($"/checkout/completed/{result.PlacedOrder.Id}");
    }

    [HttpGet("checkout/completed/{orderId:int}")]
    public async Task<IActionResult> Completed(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        var customer = await _workContext.GetCurrentCustomerAsync();
        // A missing, deleted or foreign order gives 404 here, where nopCommerce redirects to the
        // home page.
        if (order == null || order.Deleted || order.CustomerId != customer.Id)
            return NotFound();
        return View(await _checkoutModelFactory.PrepareCheckoutCompletedModelAsync(order));
    }
}
