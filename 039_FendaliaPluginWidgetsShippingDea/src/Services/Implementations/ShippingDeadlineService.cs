/*
 * Works out the daily shipping cutoff for the current store and turns it into the banner shown to
 * shoppers. Resolving starts from the configured default time. When multiple warehouses are
 * enabled and a product is given, it picks one of the product's warehouse inventory records and
 * uses that warehouse's stored cutoff, trying the store key before the global key. The banner step
 * places that time of day on today's or tomorrow's date in server local time and builds the
 * deadline, remaining time and localized message.
 */
using Fendalia.Plugin.Widgets.ShippingDeadline.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Helpers;
using Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Services.Implementations;

public class ShippingDeadlineService : IShippingDeadlineService
{
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;
    private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
    private readonly IRepository<Warehouse> _warehouseRepository;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly ILocalizationService _localizationService;

    public ShippingDeadlineService(
        IStoreContext storeContext,
        ISettingService settingService,
        IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
        IRepository<Warehouse> warehouseRepository,
        IGenericAttributeService genericAttributeService,
        ILocalizationService localizationService)
    {
        _storeContext = storeContext;
        _settingService = settingService;
        _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
        _warehouseRepository = warehouseRepository;
        _genericAttributeService = genericAttributeService;
        _localizationService = localizationService;
    }

    public async Task<TimeSpan> ResolveCutoffTimeAsync(int? productId = null)
    {
        // The current store, not an admin scope, selects both the settings layer and the warehouse
        // key.
        var storeScope = (await _storeContext.GetCurrentStoreAsync()).Id;
        var settings = await _settingService.LoadSettingAsync<ShippingDeadlineSettings>(storeScope);
        var productSettings = await _settingService.LoadSettingAsync<ProductEditorSettings>(storeScope);
        // Only the time of day of the stored default is used; an unset value equal to
        // default(DateTime) falls back to 16:00.
        var defaultTime = settings?.DefaultDeadline != default(DateTime)
            ? settings.DefaultDeadline.TimeOfDay
            : new TimeSpan(16, 0, 0);

        // Warehouse lookup only happens when multiple warehouses are enabled and a positive
        // product Id is given; otherwise the default applies.
        if (productSettings?.UseMultipleWarehouses != true || !productId.HasValue || productId.Value <= 0)
            return defaultTime;

        var productInventory = await _productWarehouseInventoryRepository.GetAllAsync(query =>
            query.Where(pwi => pwi.ProductId == productId.Value));

        // Prefers the in-stock record with the lowest Id; if none has stock, it takes the first
        // record returned, so an out-of-stock product still gets a warehouse cutoff.
        var selectedInventory = productInventory
            .Where(x => x.StockQuantity > 0)
            .OrderBy(x => x.Id)
            .FirstOrDefault() ?? productInventory.FirstOrDefault();

        if (selectedInventory is null)
            return defaultTime;

        var warehouse = await _warehouseRepository.GetByIdAsync(selectedInventory.WarehouseId);
        if (warehouse is null)
            return defaultTime;

        var warehouseDeadlineKey = WarehouseKeyHelper.GetWarehouseDeadlineKey(storeScope);
        var warehouseDeadline = await _genericAttributeService.GetAttributeAsync<string>(warehouse, warehouseDeadlineKey);

        if (string.IsNullOrWhiteSpace(warehouseDeadline) && storeScope > 0)
        {
            var globalDeadlineKey = WarehouseKeyHelper.GetWarehouseDeadlineKey(0);
            warehouseDeadline = await _genericAttributeService.GetAttributeAsync<string>(warehouse, globalDeadlineKey);
        }

        // The attribute is text such as "15:30", which parses to 15h30m; blank or unparseable text
        // yields the default time.
        return !string.IsNullOrWhiteSpace(warehouseDeadline) && TimeSpan.TryParse(warehouseDeadline, out var parsedDeadline)
            ? parsedDeadline
            : defaultTime;
    }

    public async Task<DeadlineBannerModel> PrepareDeadlineBannerModelAsync(int? productId = null)
    {
        var model = new DeadlineBannerModel();
        var cutoffTime = await ResolveCutoffTimeAsync(productId);
        var now = DateTime.Now;
        var sameDayCutoff = now.Date + cutoffTime;
        // Example: with a cutoff of 16:00 and a current time of 17:30, today's 16:00 has passed,
        // so the deadline is tomorrow at 16:00, leaving 22h30m. Being exactly at the cutoff also
        // counts as past.
        var deadline = now < sameDayCutoff ? sameDayCutoff : sameDayCutoff.AddDays(1);

        // The deadline is computed in server local time and returned in UTC, while TimeRemaining
        // is the difference between two local times.
        model.Deadline = deadline.ToUniversalTime();
        model.TimeRemaining = deadline - now;
        model.IsBeforeDeadline = now < sameDayCutoff;

        var beforeDeadlineText = await _localizationService.GetResourceAsync("Plugins.Widgets.ShippingDeadline.Banner.BeforeDeadline");
        var afterDeadlineText = await _localizationService.GetResourceAsync("Plugins.Widgets.ShippingDeadline.Banner.AfterDeadline");
        // Both resources take the cutoff as placeholder {0}, formatted as hours and minutes.
        model.Message = model.IsBeforeDeadline
            ? string.Format(beforeDeadlineText, cutoffTime.ToString(@"hh\:mm"))
            : string.Format(afterDeadlineText, cutoffTime.ToString(@"hh\:mm"));
        return model;
    }
}
