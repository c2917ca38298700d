// Registers the host's services, then what the parts bring: consumers, scheduled tasks,
// settings classes, plugin descriptors and the parts' own startups.
using System.Reflection;
using Nop.Core;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Tax;
using Nop.Web.Factories;
using Nop.Core.Caching;
using Nop.Services.Shipping.Date;
using Nop.Services.Vendors;
using Nop.Core.Configuration;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.ScheduleTasks;
using Nop.Services.Seo;
using Nop.Web.Framework;
using Nop.Web.Framework.Menu;
using Nop.Web.Framework.UI;
using Nop.Services.Directory;
using Nop.Services.Logging;
using Nop.Services.Security;
using Nop.Services.Stores;

namespace Nop.Host.Infrastructure;

/// <summary>
/// Builds the service container from fixed host bindings, including INopDataProvider bound to an
/// in-memory provider instead of a database provider, then adds what the parts' types supply.
/// AddParts runs the parts' startups after its own registrations and returns them for the caller.
/// </summary>
public static class HostServices
{
    public static void AddHostServices(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddSingleton<InMemoryDataStore>();
        services.AddScoped(typeof(IRepository<>), typeof(EntityRepository<>));
        services.AddScoped<IEventPublisher, EventPublisher>();
        services.AddScoped<IWebHelper, WebHelper>();
        services.AddScoped<IStoreContext, WebStoreContext>();
        services.AddScoped<IWorkContext, WebWorkContext>();
        services.AddScoped<Nop.Services.Authentication.IAuthenticationService, Nop.Services.Authentication.CookieAuthenticationService>();
        services.AddScoped<ISettingService, SettingService>();
        services.AddScoped<ILanguageService, LanguageService>();
        services.AddScoped<ILocalizationService, LocalizationService>();
        services.AddScoped<IGenericAttributeService, GenericAttributeService>();
        services.AddScoped<INotificationService, NotificationService>();
        services.AddScoped<IScheduleTaskService, ScheduleTaskService>();
        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IOrderService, OrderService>();
        services.AddScoped<IShoppingCartService, ShoppingCartService>();
        services.AddScoped<IProductService, ProductService>();
        services.AddScoped<ICategoryService, CategoryService>();
        services.AddScoped<IPictureService, PictureService>();
        services.AddScoped<IUrlRecordService, UrlRecordService>();
        services.AddScoped<IPluginService, PluginService>();
        services.AddScoped<IWidgetPluginManager, WidgetPluginManager>();
        services.AddScoped<IAdminMenu, AdminMenu>();
        services.AddScoped<INopHtmlHelper, NopHtmlHelper>();
        services.AddScoped<IStoreService, StoreService>();
        services.AddScoped<IPermissionService, PermissionService>();
        services.AddScoped<ICountryService, CountryService>();
        services.AddScoped<ICurrencyService, CurrencyService>();
        services.AddScoped<IPriceCalculationService, PriceCalculationService>();
        services.AddScoped<IPriceFormatter, PriceFormatter>();
        services.AddScoped<IStateProvinceService, StateProvinceService>();
        services.AddScoped<IAddressService, AddressService>();
        services.AddScoped<IAclService, AclService>();
        services.AddScoped<IStoreMappingService, StoreMappingService>();
        services.AddScoped<IDateRangeService, DateRangeService>();
        services.AddScoped<IVendorService, VendorService>();
        services.AddScoped<IProductAttributeParser, ProductAttributeParser>();
        services.AddScoped<IProductAttributeService, ProductAttributeService>();
        services.AddScoped<IProductTagService, ProductTagService>();
        services.AddScoped<IManufacturerService, ManufacturerService>();
        services.AddScoped<ISpecificationAttributeService, SpecificationAttributeService>();
        services.AddScoped<Nop.Web.Areas.Admin.Factories.IShippingModelFactory, Nop.Web.Areas.Admin.Factories.ShippingModelFactory>();
        services.AddScoped<Nop.Services.ExportImport.IExportManager, Nop.Services.ExportImport.ExportManager>();
        services.AddScoped<IProductAttributeFormatter, ProductAttributeFormatter>();
        services.AddScoped<ISearchPluginManager, SearchPluginManager>();
        services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
        services.AddScoped<IMessageTemplateService, MessageTemplateService>();
        services.AddScoped<ILocalizedEntityService, LocalizedEntityService>();
        services.AddScoped<IShipmentService, ShipmentService>();
        services.AddScoped<IShippingService, ShippingService>();
        services.AddScoped<IShippingPluginManager, ShippingPluginManager>();
        services.AddScoped<IPickupPluginManager, PickupPluginManager>();
        services.AddScoped<IPaymentPluginManager, PaymentPluginManager>();
        services.AddScoped<IPaymentService, PaymentService>();
        services.AddScoped<IOrderProcessingService, OrderProcessingService>();
        services.AddScoped<IOrderTotalCalculationService, OrderTotalCalculationService>();
        services.AddScoped<IRewardPointService, RewardPointService>();
        services.AddScoped<ITaxService, TaxService>();
        services.AddScoped<IAddressModelFactory, AddressModelFactory>();
        services.AddScoped<ICheckoutModelFactory, CheckoutModelFactory>();
        services.AddScoped<IEmailAccountService, EmailAccountService>();
        services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
        services.AddScoped<IMessageTokenProvider, MessageTokenProvider>();
        services.AddSingleton<Microsoft.AspNetCore.Mvc.Infrastructure.IActionContextAccessor, Microsoft.AspNetCore.Mvc.Infrastructure.ActionContextAccessor>();
        services.AddScoped(typeof(Nop.Services.Attributes.IAttributeFormatter<,>), typeof(Nop.Services.Attributes.AttributeFormatter<,>));
        services.AddScoped<Nop.Services.Blogs.IBlogService, Nop.Services.Blogs.BlogService>();
        services.AddScoped<Nop.Services.News.INewsService, Nop.Services.News.NewsService>();
        services.AddScoped<Nop.Services.Helpers.IDateTimeHelper, Nop.Services.Helpers.DateTimeHelper>();
        services.AddScoped<Nop.Services.Html.IHtmlFormatter, Nop.Services.Html.HtmlFormatter>();
        services.AddScoped<IGiftCardService, GiftCardService>();
        services.AddScoped<Nop.Services.Logging.ILogger, DefaultLogger>();
        services.AddScoped<ICustomerRegistrationService, CustomerRegistrationService>();
        services.AddScoped<INopDataProvider, InMemoryDataProvider>();
        services.AddScoped<Nop.Services.Media.IDownloadService, Nop.Services.Media.DownloadService>();
        services.AddScoped<ISmtpBuilder, SmtpBuilder>();
        services.AddScoped<IQueuedEmailService, QueuedEmailService>();
        services.AddScoped<IEmailSender, EmailSender>();
        services.AddScoped(typeof(Nop.Services.Attributes.IAttributeParser<,>), typeof(Nop.Services.Attributes.AttributeParser<,>));
        services.AddScoped<IEncryptionService, EncryptionService>();
        services.AddScoped<Nop.Services.Discounts.IDiscountService, Nop.Services.Discounts.DiscountService>();
    }

    private static readonly MethodInfo LoadSetting = typeof(HostServices).GetMethod(nameof(LoadSettingOfStore), BindingFlags.NonPublic | BindingFlags.Static)!;

    private static object LoadSettingOfStore<T>(IServiceProvider provider) where T : ISettings, new()
    {
        var store = provider.GetRequiredService<IStoreContext>().GetCurrentStore();
        return provider.GetRequiredService<ISettingService>().LoadSettingAsync<T>(store?.Id ?? 0).Result;
    }

    /// <returns>The parts' startups, in their order</returns>
    public static IList<INopStartup> AddParts(this IServiceCollection services, IReadOnlyList<Part> parts, IConfiguration configuration)
    {
        var types = parts.TypesOf().ToList();
        foreach (var type in types)
        {
            foreach (var consumer in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                services.AddScoped(consumer, type);
            if (typeof(IScheduleTask).IsAssignableFrom(type))
                services.AddScoped(type);
        }

        // A settings class can be asked for directly; it holds the current store's values.
        foreach (var settings in types.Concat(typeof(ISettings).Assembly.GetTypes())
                     .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(ISettings).IsAssignableFrom(t)).Distinct())
        {
            var load = LoadSetting.MakeGenericMethod(settings);
            services.AddScoped(settings, provider => load.Invoke(null, new object[] { provider })!);
        }

        var pluginsInfo = new PluginsInfo();
        // Descriptors come from each part's Descriptor() result, and any that is not a
        // PluginDescriptor is dropped. nopCommerce reads them from plugin.json files in the
        // Plugins folder instead.
        pluginsInfo.PluginDescriptors.AddRange(parts.Select(p => p.Descriptor()).OfType<PluginDescriptor>());
        services.AddSingleton(pluginsInfo);

        // A part's own registrations come last, so they replace the host's.
        var startups = types.Where(t => typeof(INopStartup).IsAssignableFrom(t))
            .Select(t => (INopStartup)Activator.CreateInstance(t)!)
            .OrderBy(s => s.Order).ToList();
        foreach (var startup in startups)
            startup.ConfigureServices(services, configuration);

        // A consumer that a part's startup registers itself is still run once per event.
        var consumers = services.Where(d => d.ServiceType.IsGenericType && d.ServiceType.GetGenericTypeDefinition() == typeof(IConsumer<>)).ToList();
        foreach (var repeat in consumers.Where(d => d.ImplementationType != null)
                     .GroupBy(d => (d.ServiceType, d.ImplementationType)).SelectMany(g => g.Skip(1)))
            services.Remove(repeat);
        return startups;
    }
}
