// The storefront pages the parts' widgets are reached from, each in its plainest form.
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Seo;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Orders;
using Nop.Web.Models.Catalog;

namespace Nop.Host.Controllers;

/// <summary>
/// A product in a list: its name links to its page.
/// </summary>
public record ProductBoxModel(int Id, string Name, string Slug, decimal Price);

/// <summary>
/// Storefront controllers that read data through the host's services and answer with simple views
/// or redirects, doing less than nopCommerce's public controllers: product and category pages share
/// one slug action, lists have no paging, and HomeController, search and category pages all build
/// ProductBoxModel rows through CatalogController.BoxesAsync.
/// </summary>
public class HomeController : Controller
{
    private readonly IProductService _productService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IStoreContext _storeContext;

    public HomeController(IProductService productService, IUrlRecordService urlRecordService, IStoreContext storeContext)
    {
        _productService = productService;
        _urlRecordService = urlRecordService;
        _storeContext = storeContext;
    }

    public async Task<IActionResult> Index()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var products = await _productService.SearchProductsAsync(storeId: store.Id, visibleIndividuallyOnly: true);
        return View(await CatalogController.BoxesAsync(products, _urlRecordService));
    }
}

public class CatalogController : Controller
{
    private readonly IProductService _productService;
    private readonly ICategoryService _categoryService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IRepository<UrlRecord> _urlRecordRepository;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;

    public CatalogController(IProductService productService, ICategoryService categoryService, IUrlRecordService urlRecordService,
        IRepository<UrlRecord> urlRecordRepository, IStoreContext storeContext, IWorkContext workContext)
    {
        _productService = productService;
        _categoryService = categoryService;
        _urlRecordService = urlRecordService;
        _urlRecordRepository = urlRecordRepository;
        _storeContext = storeContext;
        _workContext = workContext;
    }

    public static async Task<List<ProductBoxModel>> BoxesAsync(IEnumerable<Product> products, IUrlRecordService urlRecordService)
    {
        var boxes = new List<ProductBoxModel>();
        foreach (var product in products)
            boxes.Add(new ProductBoxModel(product.Id, product.Name, await urlRecordService.GetSeNameAsync(product), product.Price));
        return boxes;
    }

    /// <summary>
    /// The storefront search: the products the product service finds for the keywords.
    /// </summary>
    [HttpGet("search")]
    public async Task<IActionResult> Search(string? q, bool sid = false)
    {
        ViewData["q"] = q;
        // Any query that is not blank is searched, unlike nopCommerce, which refuses keywords
        // shorter than the catalog setting for the minimum search term length.
        if (string.IsNullOrWhiteSpace(q))
            return View(new List<ProductBoxModel>());
        var store = await _storeContext.GetCurrentStoreAsync();
        var language = await _workContext.GetWorkingLanguageAsync();
        var products = await _productService.SearchProductsAsync(storeId: store.Id, visibleIndividuallyOnly: true, keywords: q,
            searchDescriptions: sid, languageId: language.Id);
        return View(await BoxesAsync(products, _urlRecordService));
    }

    public async Task<IActionResult> Slug(string seName, [FromServices] IPriceCalculationService priceCalculationService, [FromServices] IAclService aclService,
        [FromServices] IProductAttributeService productAttributeService)
    {
        var urlRecord = _urlRecordRepository.Table.FirstOrDefault(u => u.IsActive &&
            string.Equals(u.Slug, seName, StringComparison.InvariantCultureIgnoreCase));
        if (urlRecord?.EntityName == nameof(Category))
        {
            var category = await _categoryService.GetCategoryByIdAsync(urlRecord.EntityId);
            // Here, and for products below, only deletion, publishing and ACL decide a 404, while
            // nopCommerce also checks the store mapping before showing a category or product.
            if (category == null || category.Deleted || !category.Published || !await aclService.AuthorizeAsync(category))
                return NotFound();
            var store = await _storeContext.GetCurrentStoreAsync();
            ViewData["Title"] = category.Name;
            var products = await _productService.SearchProductsAsync(categoryIds: new[] { category.Id }, storeId: store.Id, visibleIndividuallyOnly: true);
            return View("Category", await BoxesAsync(products, _urlRecordService));
        }
        if (urlRecord?.EntityName != nameof(Product))
            return NotFound();
        var product = await _productService.GetProductByIdAsync(urlRecord.EntityId);
        if (product == null || product.Deleted || !product.Published || !await aclService.AuthorizeAsync(product))
            return NotFound();
        // The price the customer pays, as the host's price calculation gives it.
        var (_, finalPrice, _, _) = await priceCalculationService.GetFinalPriceAsync(product,
            await _workContext.GetCurrentCustomerAsync(), await _storeContext.GetCurrentStoreAsync());
        // The product's attributes, offered with their values at the add-to-cart button.
        var attributes = new List<(ProductAttributeMapping Mapping, string Name, IList<ProductAttributeValue> Values)>();
        foreach (var mapping in await productAttributeService.GetProductAttributeMappingsByProductIdAsync(product.Id))
            attributes.Add((mapping, (await productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId)).Name,
                await productAttributeService.GetProductAttributeValuesAsync(mapping.Id)));
        ViewData["Attributes"] = attributes;
        return View("ProductDetails", new ProductDetailsModel
        {
            Id = product.Id,
            Name = product.Name,
            ShortDescription = product.ShortDescription,
            FullDescription = product.FullDescription,
            Price = finalPrice.ToString("0.00")
        });
    }
}

public class ShoppingCartController : Controller
{
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IProductService _productService;
    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;

    public ShoppingCartController(IShoppingCartService shoppingCartService, IProductService productService,
        IWorkContext workContext, IStoreContext storeContext)
    {
        _shoppingCartService = shoppingCartService;
        _productService = productService;
        _workContext = workContext;
        _storeContext = storeContext;
    }

    [HttpPost("addproducttocart/details/{productId:int}/{shoppingCartTypeId:int}")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> AddProductToCart(int productId, int shoppingCartTypeId, [FromServices] IProductAttributeService productAttributeService,
        [FromServices] IProductAttributeParser productAttributeParser, int quantity = 1)
    {
        var product = await _productService.GetProductByIdAsync(productId);
        var store = await _storeContext.GetCurrentStoreAsync();
        // The value chosen for each attribute (field product_attribute_{mapping id}).
        var attributesXml = string.Empty;
        // Only list-style value ids posted as product_attribute_{id} are read, and the quantity
        // comes from a plain quantity argument, while nopCommerce also reads text, date, file and
        // rental fields from the form.
        foreach (var mapping in await productAttributeService.GetProductAttributeMappingsByProductIdAsync(productId))
            if (int.TryParse(Request.Form[$"product_attribute_{mapping.Id}"], out var valueId) && valueId > 0)
                attributesXml = productAttributeParser.AddProductAttribute(attributesXml, mapping, valueId.ToString());
        var warnings = await _shoppingCartService.AddToCartAsync(await _workContext.GetCurrentCustomerAsync(), product,
            (ShoppingCartType)shoppingCartTypeId, store.Id, attributesXml, Math.Max(quantity, 1));
        // nopCommerce answers this route with JSON; this stub answers with a 400 carrying the
        // warnings or a redirect.
        if (warnings.Any())
            return BadRequest(string.Join(" ", warnings));
        return Redirect((ShoppingCartType)shoppingCartTypeId == ShoppingCartType.Wishlist ? "/wishlist" : "/cart");
    }

    [HttpGet("wishlist")]
    public async Task<IActionResult> Wishlist()
    {
        var store = await _storeContext.GetCurrentStoreAsync();
        var items = await _shoppingCartService.GetShoppingCartAsync(await _workContext.GetCurrentCustomerAsync(), ShoppingCartType.Wishlist, store.Id);
        var products = new List<Product>();
        foreach (var item in items)
            products.Add(await _productService.GetProductByIdAsync(item.ProductId));
        return View(products);
    }
}

public class PictureController : Controller
{
    private readonly IPictureService _pictureService;
    private readonly IRepository<Picture> _pictureRepository;

    public PictureController(IPictureService pictureService, IRepository<Picture> pictureRepository)
    {
        _pictureService = pictureService;
        _pictureRepository = pictureRepository;
    }

    /// <summary>
    /// A picture at the address the picture service gives it ({id}_{size}.{extension}), as stored.
    /// </summary>
    [HttpGet("images/thumbs/{pictureId:int}_{size:int}.{extension}")]
    public async Task<IActionResult> Thumb(int pictureId)
    {
        // The size in the address is ignored and the stored binary is sent as it is, while
        // nopCommerce writes resized thumbnails under images/thumbs and serves them as static
        // files.
        var picture = await _pictureRepository.GetByIdAsync(pictureId);
        var binary = picture == null ? null : await _pictureService.GetPictureBinaryByPictureIdAsync(pictureId);
        if (binary?.BinaryData == null)
            return NotFound();
        return File(binary.BinaryData, picture!.MimeType);
    }
}

public class LoginModel
{
    public string Email { get; set; }
    public string Password { get; set; }
    public string? ReturnUrl { get; set; }
}

public class CustomerController : Controller
{
    private readonly ICustomerService _customerService;
    private readonly ICustomerRegistrationService _customerRegistrationService;
    private readonly Nop.Services.Authentication.IAuthenticationService _authenticationService;
    private readonly IWorkContext _workContext;
    private readonly ILanguageService _languageService;

    public CustomerController(ICustomerService customerService, ICustomerRegistrationService customerRegistrationService,
        Nop.Services.Authentication.IAuthenticationService authenticationService, IWorkContext workContext, ILanguageService languageService)
    {
        _customerService = customerService;
        _customerRegistrationService = customerRegistrationService;
        _authenticationService = authenticationService;
        _workContext = workContext;
        _languageService = languageService;
    }

    [HttpGet("login")]
    public IActionResult Login(string? returnUrl) => View(new LoginModel { ReturnUrl = returnUrl });

    [HttpPost("login")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Login(LoginModel model)
    {
        if (await _customerRegistrationService.ValidateCustomerAsync(model.Email, model.Password) != CustomerLoginResults.Successful)
        {
            ModelState.AddModelError(string.Empty, "Wrong e-mail or password.");
            return View(model);
        }

        // The sign-in is never persistent, and the guest's cart is not moved to the signed-in
        // customer as nopCommerce's login does.
        await _authenticationService.SignInAsync(await _customerService.GetCustomerByEmailAsync(model.Email), false);
        return LocalRedirect(Url.IsLocalUrl(model.ReturnUrl) ? model.ReturnUrl : "/");
    }

    [HttpGet("logout")]
    public async Task<IActionResult> Logout()
    {
        await _authenticationService.SignOutAsync();
        return Redirect("/");
    }

    [HttpGet("changelanguage/{langid:int}")]
    public async Task<IActionResult> SetLanguage(int langid, string? returnUrl)
    {
        var language = await _languageService.GetLanguageByIdAsync(langid);
        if (language is { Published: true })
            await _workContext.SetWorkingLanguageAsync(language);
        return LocalRedirect(Url.IsLocalUrl(returnUrl) ? returnUrl : "/");
    }
}

public class CommonController : Controller
{
    /// <summary>
    /// The storefront page for a visitor refused a page.
    /// </summary>
    public IActionResult AccessDenied() => View();
}

public class OrderController : Controller
{
    private readonly IOrderService _orderService;
    private readonly IWorkContext _workContext;
    private readonly Nop.Services.Shipping.IShipmentService _shipmentService;

    public OrderController(IOrderService orderService, IWorkContext workContext, Nop.Services.Shipping.IShipmentService shipmentService)
    {
        _orderService = orderService;
        _workContext = workContext;
        _shipmentService = shipmentService;
    }

    [Authorize]
    [HttpGet("orderdetails/{orderId:int}")]
    public async Task<IActionResult> Details(int orderId)
    {
        var order = await _orderService.GetOrderByIdAsync(orderId);
        var customer = await _workContext.GetCurrentCustomerAsync();
        // A missing, deleted or foreign order gives 404 here, where nopCommerce's order details
        // answer with a challenge.
        if (order == null || order.Deleted || order.CustomerId != customer.Id)
            return NotFound();
        ViewData["Shipments"] = await _shipmentService.GetShipmentsByOrderIdAsync(order.Id);
        return View(new Nop.Web.Models.Order.OrderDetailsModel
        {
            Id = order.Id, CustomOrderNumber = order.CustomOrderNumber, CreatedOn = order.CreatedOnUtc, OrderStatus = order.OrderStatus.ToString(),
            PaymentMethod = order.PaymentMethodSystemName, PaymentMethodStatus = order.PaymentStatus.ToString(), ShippingMethod = order.ShippingMethod,
            OrderTotal = order.OrderTotal.ToString("0.00")
        });
    }
}
