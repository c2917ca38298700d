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
using Nop.Web.Factories;
using Nop.Web.Models.Common;

namespace Nop.Host.Controllers;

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
    private readonly IAddressModelFactory _addressModelFactory;
    private readonly IRepository<AddressAttribute> _addressAttributeRepository;
    private readonly IRepository<AddressAttributeValue> _addressAttributeValueRepository;
    private readonly IRepository<CustomerAttribute> _customerAttributeRepository;
    private readonly IRepository<CustomerPassword> _passwordRepository;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IProductService _productService;
    private readonly IStoreContext _storeContext;

    public AddressController(IWorkContext workContext, ICustomerService customerService, IAddressService addressService,
        IAddressModelFactory addressModelFactory,
        IRepository<AddressAttribute> addressAttributeRepository, IRepository<AddressAttributeValue> addressAttributeValueRepository,
        IRepository<CustomerAttribute> customerAttributeRepository,
        IRepository<CustomerPassword> passwordRepository, IGenericAttributeService genericAttributeService,
        IShoppingCartService shoppingCartService, IProductService productService, IStoreContext storeContext)
    {
        _workContext = workContext;
        _customerService = customerService;
        _addressService = addressService;
        _addressModelFactory = addressModelFactory;
        _addressAttributeRepository = addressAttributeRepository;
        _addressAttributeValueRepository = addressAttributeValueRepository;
        _customerAttributeRepository = customerAttributeRepository;
        _passwordRepository = passwordRepository;
        _genericAttributeService = genericAttributeService;
        _shoppingCartService = shoppingCartService;
        _productService = productService;
        _storeContext = storeContext;
    }


    /// <summary>
    /// The posted values of the attributes named {kind}_attribute_{id}, as the shop's attribute XML.
    /// </summary>
    private string? AttributesXml(string kind, IEnumerable<(int Id, string Element)> attributes)
    {
        // Stores each posted field as one trimmed text value whatever the attribute's control
        // type; nopCommerce's attribute parsers treat each control type apart, adding one value
        // per checked checkbox, for example.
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
        // Writes the customer, the role mapping and the password row directly; nopCommerce
        // registers through its customer registration service, which also validates the password
        // and stores it in the configured password format, and then shows a registration result
        // page rather than going to login.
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
    public async Task<IActionResult> AddressAdd()
    {
        var model = new AddressModel();
        await _addressModelFactory.PrepareAddressModelAsync(model, null!, false, new AddressSettings());
        return View("AddressForm", model);
    }

    [Authorize]
    [HttpPost("customer/addressadd")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddressAdd([Bind(Prefix = "Address")] AddressModel model)
    {
        // Saves without validating the model or the address attributes; nopCommerce's address add
        // checks both and shows the form again with the errors.
        var customer = await _workContext.GetCurrentCustomerAsync();
        var address = new Address
        {
            FirstName = model.FirstName, LastName = model.LastName, Email = model.Email, Company = model.Company, CountryId = model.CountryId,
            StateProvinceId = model.StateProvinceId, City = model.City, Address1 = model.Address1, ZipPostalCode = model.ZipPostalCode,
            PhoneNumber = model.PhoneNumber, CustomAttributes = PostedAddressAttributes()!, CreatedOnUtc = DateTime.UtcNow
        };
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
}
