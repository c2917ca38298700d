// The storefront's address forms: register, customer info, address book, cart and the checkout's
// address steps. Field names follow the shop's conventions ({Prefix}.Address1 with id
// {Prefix}_Address1; custom attributes as address_attribute_{id} / customer_attribute_{id}).
using System.Xml.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Orders;

namespace Nop.Host.Controllers;

public class AddressModel
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string Company { get; set; }
    public int? CountryId { get; set; }
    public int? StateProvinceId { get; set; }
    public string City { get; set; }
    public string Address1 { get; set; }
    public string ZipPostalCode { get; set; }
    public string PhoneNumber { get; set; }

    public Address ToEntity(string? customAttributes) => new()
    {
        FirstName = FirstName, LastName = LastName, Email = Email, Company = Company, CountryId = CountryId,
        StateProvinceId = StateProvinceId, City = City, Address1 = Address1, ZipPostalCode = ZipPostalCode,
        PhoneNumber = PhoneNumber, CustomAttributes = customAttributes!, CreatedOnUtc = DateTime.UtcNow
    };
}

/// <summary>
/// One address form on a page: its field prefix and what its lists offer.
/// </summary>
public record AddressFormModel(string Prefix, AddressModel Address, IList<Nop.Core.Domain.Directory.Country> Countries,
    IList<Nop.Core.Domain.Directory.StateProvince> States, IList<AddressAttribute> Attributes, IList<AddressAttributeValue> Values);

public class RegisterModel
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Company { get; set; }
    public string Phone { get; set; }
}

public record CustomerFormModel(RegisterModel Customer, IList<CustomerAttribute> Attributes, IDictionary<int, string> AttributeValues, bool Register);

public class AddressController : Controller
{
    public const string CustomerAttributesKey = "CustomCustomerAttributes";

    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IStateProvinceService _stateProvinceService;
    private readonly IRepository<AddressAttribute> _addressAttributeRepository;
    private readonly IRepository<AddressAttributeValue> _addressAttributeValueRepository;
    private readonly IRepository<CustomerAttribute> _customerAttributeRepository;
    private readonly IRepository<CustomerPassword> _passwordRepository;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;

    public AddressController(IWorkContext workContext, ICustomerService customerService, IAddressService addressService,
        ICountryService countryService, IStateProvinceService stateProvinceService,
        IRepository<AddressAttribute> addressAttributeRepository, IRepository<AddressAttributeValue> addressAttributeValueRepository,
        IRepository<CustomerAttribute> customerAttributeRepository,
        IRepository<CustomerPassword> passwordRepository, IGenericAttributeService genericAttributeService,
        IShoppingCartService shoppingCartService, IProductService productService, IStoreContext storeContext)
    {
        _workContext = workContext;
        _customerService = customerService;
        _addressService = addressService;
        _countryService = countryService;
        _stateProvinceService = stateProvinceService;
        _addressAttributeRepository = addressAttributeRepository;
        _addressAttributeValueRepository = addressAttributeValueRepository;
        _customerAttributeRepository = customerAttributeRepository;
        _passwordRepository = passwordRepository;
        _genericAttributeService = genericAttributeService;
        _shoppingCartService = shoppingCartService;
        _productService = productService;
        _storeContext = storeContext;
    }

    private async Task<AddressFormModel> FormAsync(string prefix, AddressModel? address = null)
    {
        var countries = await _countryService.GetAllCountriesAsync();
        var states = new List<Nop.Core.Domain.Directory.StateProvince>();
        foreach (var country in countries)
            states.AddRange(await _stateProvinceService.GetStateProvincesByCountryIdAsync(country.Id));
        return new AddressFormModel(prefix, address ?? new AddressModel { CountryId = countries.FirstOrDefault()?.Id }, countries, states,
            _addressAttributeRepository.Table.OrderBy(a => a.DisplayOrder).ThenBy(a => a.Id).ToList(), _addressAttributeValueRepository.Table.ToList());
    }

    /// <summary>
    /// The posted values of the attributes named {kind}_attribute_{id}, as the shop's attribute XML.
    /// </summary>
    private string? AttributesXml(string kind, IEnumerable<(int Id, string Element)> attributes)
    {
        var root = new XElement("Attributes");
        foreach (var (id, element) in attributes)
        {
            var value = Request.Form[$"{kind}_attribute_{id}"].ToString();
            if (!string.IsNullOrWhiteSpace(value))
                root.Add(new XElement(element, new XAttribute("ID", id),
                    new XElement(element + "Value", new XElement("Value", value.Trim()))));
        }
        return root.HasElements ? root.ToString(SaveOptions.DisableFormatting) : null;
    }

    private string? PostedAddressAttributes() =>
        AttributesXml("address", _addressAttributeRepository.Table.ToList().Select(a => (a.Id, nameof(AddressAttribute))));

    private async Task SaveCustomerAttributesAsync(Customer customer) =>
        await _genericAttributeService.SaveAttributeAsync(customer, CustomerAttributesKey,
            AttributesXml("customer", _customerAttributeRepository.Table.ToList().Select(a => (a.Id, nameof(CustomerAttribute)))));

    private async Task<CustomerFormModel> CustomerFormAsync(RegisterModel model, Customer? customer, bool register)
    {
        var values = new Dictionary<int, string>();
        var xml = customer == null ? null : await _genericAttributeService.GetAttributeAsync<string>(customer, CustomerAttributesKey);
        if (!string.IsNullOrEmpty(xml))
            foreach (var element in XElement.Parse(xml).Elements())
                values[(int)element.Attribute("ID")!] = element.Descendants("Value").FirstOrDefault()?.Value ?? string.Empty;
        return new CustomerFormModel(model, _customerAttributeRepository.Table.OrderBy(a => a.DisplayOrder).ToList(), values, register);
    }

    [HttpGet("register")]
    public async Task<IActionResult> Register() => View("CustomerForm", await CustomerFormAsync(new RegisterModel(), null, true));

    [HttpPost("register")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Register(RegisterModel model)
    {
        if (string.IsNullOrWhiteSpace(model.Email) || string.IsNullOrWhiteSpace(model.Password) ||
            await _customerService.GetCustomerByEmailAsync(model.Email) != null)
        {
            ModelState.AddModelError(string.Empty, "Enter a new e-mail and a password.");
            return View("CustomerForm", await CustomerFormAsync(model, null, true));
        }
        var customer = await _workContext.GetCurrentCustomerAsync();
        customer.Email = model.Email.Trim();
        customer.Username = customer.Email;
        customer.FirstName = model.FirstName;
        customer.LastName = model.LastName;
        customer.Company = model.Company;
        customer.Phone = model.Phone;
        await _customerService.UpdateCustomerAsync(customer);
        var registered = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName);
        await _customerService.AddCustomerRoleMappingAsync(new CustomerCustomerRoleMapping { CustomerId = customer.Id, CustomerRoleId = registered.Id });
        await _passwordRepository.InsertAsync(new CustomerPassword { CustomerId = customer.Id, Password = model.Password });
        await SaveCustomerAttributesAsync(customer);
        return Redirect("/login");
    }

    [Authorize]
    [HttpGet("customer/info")]
    public async Task<IActionResult> Info()
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        return View("CustomerForm", await CustomerFormAsync(new RegisterModel
        {
            Email = customer.Email, FirstName = customer.FirstName, LastName = customer.LastName, Company = customer.Company, Phone = customer.Phone
        }, customer, false));
    }

    [Authorize]
    [HttpPost("customer/info")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Info(RegisterModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        customer.FirstName = model.FirstName;
        customer.LastName = model.LastName;
        customer.Company = model.Company;
        customer.Phone = model.Phone;
        await _customerService.UpdateCustomerAsync(customer);
        await SaveCustomerAttributesAsync(customer);
        return Redirect("/customer/info");
    }

    [Authorize]
    [HttpGet("customer/addresses")]
    public async Task<IActionResult> Addresses() =>
        View(await _customerService.GetAddressesByCustomerIdAsync((await _workContext.GetCurrentCustomerAsync()).Id));

    [Authorize]
    [HttpGet("customer/addressadd")]
    public async Task<IActionResult> AddressAdd() => View("AddressForm", await FormAsync("Address"));

    [Authorize]
    [HttpPost("customer/addressadd")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddressAdd([Bind(Prefix = "Address")] AddressModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var address = model.ToEntity(PostedAddressAttributes());
        await _addressService.InsertAddressAsync(address);
        await _customerService.InsertCustomerAddressAsync(customer, address);
        return Redirect("/customer/addresses");
    }

    [HttpGet("cart")]
    public async Task<IActionResult> Cart()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var items = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.ShoppingCart, store.Id);
        var lines = new List<(ShoppingCartItem Item, Nop.Core.Domain.Catalog.Product Product)>();
        foreach (var item in items)
            lines.Add((item, await _productService.GetProductByIdAsync(item.ProductId)));
        return View(lines);
    }

    [Authorize]
    [HttpGet("checkout/billingaddress")]
    public async Task<IActionResult> BillingAddress() => View("AddressForm", await FormAsync("BillingNewAddress"));

    [Authorize]
    [HttpPost("checkout/billingaddress")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> BillingAddress([Bind(Prefix = "BillingNewAddress")] AddressModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var address = model.ToEntity(PostedAddressAttributes());
        await _addressService.InsertAddressAsync(address);
        await _customerService.InsertCustomerAddressAsync(customer, address);
        customer.BillingAddressId = address.Id;
        await _customerService.UpdateCustomerAsync(customer);
        return Redirect("/checkout/shippingaddress");
    }

    [Authorize]
    [HttpGet("checkout/shippingaddress")]
    public async Task<IActionResult> ShippingAddress() => View("AddressForm", await FormAsync("ShippingNewAddress"));

    [Authorize]
    [HttpPost("checkout/shippingaddress")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ShippingAddress([Bind(Prefix = "ShippingNewAddress")] AddressModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        var address = model.ToEntity(PostedAddressAttributes());
        await _addressService.InsertAddressAsync(address);
        await _customerService.InsertCustomerAddressAsync(customer, address);
        customer.ShippingAddressId = address.Id;
        await _customerService.UpdateCustomerAsync(customer);
        return Redirect("/checkout/shippingmethod");
    }
}
