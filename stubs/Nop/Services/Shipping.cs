// Stand-in for the shop host's shipping: shipments, the shipping plugins that compute rates and
// pickup points, and shipment tracking.
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Shipping;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Services.Shipping.Pickup;
using Nop.Services.Shipping.Tracking;

namespace Nop.Services.Shipping
{
    public interface IShipmentService
    {
        Task<Shipment> GetShipmentByIdAsync(int shipmentId);
        Task<IList<Shipment>> GetShipmentsByIdsAsync(int[] shipmentIds);
        Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId, bool? shipped = null, bool? readyForPickup = null, bool? delivered = null, int vendorId = 0);
        Task InsertShipmentAsync(Shipment shipment);
        Task UpdateShipmentAsync(Shipment shipment);
        Task DeleteShipmentAsync(Shipment shipment);
    }

    public partial class ShipmentService : IShipmentService
    {
        private readonly IRepository<Shipment> _shipmentRepository;

        public ShipmentService(IRepository<Shipment> shipmentRepository)
        {
            _shipmentRepository = shipmentRepository;
        }

        public virtual Task<Shipment> GetShipmentByIdAsync(int shipmentId) => _shipmentRepository.GetByIdAsync(shipmentId);

        public virtual Task<IList<Shipment>> GetShipmentsByIdsAsync(int[] shipmentIds) =>
            _shipmentRepository.GetAllAsync(query => query.Where(s => shipmentIds.Contains(s.Id)));

        /// <summary>
        /// vendorId is ignored here; nopCommerce keeps only shipments that hold items of that
        /// vendor's products.
        /// </summary>
        public virtual Task<IList<Shipment>> GetShipmentsByOrderIdAsync(int orderId, bool? shipped = null, bool? readyForPickup = null, bool? delivered = null, int vendorId = 0) =>
            _shipmentRepository.GetAllAsync(query => query.Where(s => s.OrderId == orderId &&
                (shipped == null || s.ShippedDateUtc.HasValue == shipped) && (readyForPickup == null || s.ReadyForPickupDateUtc.HasValue == readyForPickup) &&
                (delivered == null || s.DeliveryDateUtc.HasValue == delivered)).OrderBy(s => s.Id));

        public virtual Task InsertShipmentAsync(Shipment shipment) => _shipmentRepository.InsertAsync(shipment);

        public virtual Task UpdateShipmentAsync(Shipment shipment) => _shipmentRepository.UpdateAsync(shipment);

        public virtual Task DeleteShipmentAsync(Shipment shipment) => _shipmentRepository.DeleteAsync(shipment);
    }

    /// <summary>
    /// What a shipping plugin is asked to price: the cart's items and where they go.
    /// </summary>
    public partial class GetShippingOptionRequest
    {
        public Customer Customer { get; set; }
        public IList<PackageItem> Items { get; set; } = new List<PackageItem>();
        public Address ShippingAddress { get; set; }
        public Country CountryFrom { get; set; }
        public string ZipPostalCodeFrom { get; set; }
        public int StoreId { get; set; }

        public partial class PackageItem
        {
            public PackageItem(ShoppingCartItem sci, Product product, int? overriddenQuantity = null)
            {
                ShoppingCartItem = sci;
                Product = product;
                OverriddenQuantity = overriddenQuantity;
            }

            public ShoppingCartItem ShoppingCartItem { get; set; }
            public Product Product { get; set; }
            public int? OverriddenQuantity { get; set; }

            public int GetQuantity() => OverriddenQuantity ?? ShoppingCartItem.Quantity;
        }
    }

    public partial class GetShippingOptionResponse
    {
        public IList<ShippingOption> ShippingOptions { get; set; } = new List<ShippingOption>();
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();

        public void AddError(string error) => Errors.Add(error);
    }

    /// <summary>
    /// A shipping plugin: prices the ways it ships a request and tracks its shipments.
    /// </summary>
    public partial interface IShippingRateComputationMethod : IPlugin
    {
        Task<GetShippingOptionResponse> GetShippingOptionsAsync(GetShippingOptionRequest getShippingOptionRequest);
        Task<decimal?> GetFixedRateAsync(GetShippingOptionRequest getShippingOptionRequest);
        Task<IShipmentTracker> GetShipmentTrackerAsync();
    }

    public interface IShippingPluginManager
    {
        Task<IList<IShippingRateComputationMethod>> LoadActivePluginsAsync(Customer? customer = null, int storeId = 0, string? systemName = null);
        Task<IShippingRateComputationMethod> LoadPluginBySystemNameAsync(string systemName);
    }

    /// <summary>
    /// The installed shipping plugins listed as active in ShippingSettings.
    /// </summary>
    public partial class ShippingPluginManager : IShippingPluginManager
    {
        private readonly IPluginService _pluginService;
        private readonly ISettingService _settingService;

        public ShippingPluginManager(IPluginService pluginService, ISettingService settingService)
        {
            _pluginService = pluginService;
            _settingService = settingService;
        }

        public virtual async Task<IList<IShippingRateComputationMethod>> LoadActivePluginsAsync(Customer? customer = null, int storeId = 0, string? systemName = null)
        {
            // The customer argument is unused, and the plugin service here filters by neither
            // customer nor store; nopCommerce also limits plugins by the customer's roles and the
            // store.
            var active = (await _settingService.LoadSettingAsync<ShippingSettings>(storeId)).ActiveShippingRateComputationMethodSystemNames;
            return (await _pluginService.GetPluginsAsync<IShippingRateComputationMethod>())
                .Where(p => active.Contains(p.PluginDescriptor.SystemName, StringComparer.InvariantCultureIgnoreCase) &&
                            (systemName == null || p.PluginDescriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase)))
                .ToList();
        }

        public virtual async Task<IShippingRateComputationMethod> LoadPluginBySystemNameAsync(string systemName) =>
            (await _pluginService.GetPluginsAsync<IShippingRateComputationMethod>())
            .FirstOrDefault(p => p.PluginDescriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase))!;
    }

    public interface IShippingService
    {
        Task<decimal> GetTotalWeightAsync(GetShippingOptionRequest request, bool includeCheckoutAttributes = true, bool ignoreFreeShippedItems = false);
        Task<IList<ShippingMethod>> GetAllShippingMethodsAsync(int? filterByCountryId = null);
        Task DeleteShippingMethodAsync(ShippingMethod shippingMethod);
        Task<GetShippingOptionResponse> GetShippingOptionsAsync(IList<ShoppingCartItem> cart, Address shippingAddress, Customer? customer = null,
            string? allowedShippingRateComputationMethodSystemName = "", int storeId = 0);
    }

    public partial class ShippingService : IShippingService
    {
        private readonly IRepository<ShippingMethod> _shippingMethodRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<Address> _addressRepository;
        private readonly IRepository<Country> _countryRepository;
        private readonly IShippingPluginManager _shippingPluginManager;
        private readonly ShippingSettings _shippingSettings;

        public ShippingService(IRepository<ShippingMethod> shippingMethodRepository, IRepository<Product> productRepository,
            IRepository<Address> addressRepository, IRepository<Country> countryRepository, IShippingPluginManager shippingPluginManager,
            ShippingSettings shippingSettings)
        {
            _shippingMethodRepository = shippingMethodRepository;
            _productRepository = productRepository;
            _addressRepository = addressRepository;
            _countryRepository = countryRepository;
            _shippingPluginManager = shippingPluginManager;
            _shippingSettings = shippingSettings;
        }

        /// <summary>
        /// The items' product weight times their quantity, summed.
        /// </summary>
        public virtual Task<decimal> GetTotalWeightAsync(GetShippingOptionRequest request, bool includeCheckoutAttributes = true, bool ignoreFreeShippedItems = false) =>
            Task.FromResult(request.Items.Sum(item => item.Product.Weight * item.GetQuantity()));

        /// <summary>
        /// filterByCountryId is ignored; nopCommerce leaves out the methods restricted for that
        /// country.
        /// </summary>
        public virtual Task<IList<ShippingMethod>> GetAllShippingMethodsAsync(int? filterByCountryId = null) =>
            _shippingMethodRepository.GetAllAsync(query => query.OrderBy(m => m.DisplayOrder).ThenBy(m => m.Id));

        public virtual Task DeleteShippingMethodAsync(ShippingMethod shippingMethod) => _shippingMethodRepository.DeleteAsync(shippingMethod);

        /// <summary>
        /// Asks each active shipping plugin for its options for the cart, sent from the shipping
        /// origin address to the given address.
        /// </summary>
        public virtual async Task<GetShippingOptionResponse> GetShippingOptionsAsync(IList<ShoppingCartItem> cart, Address shippingAddress, Customer? customer = null,
            string? allowedShippingRateComputationMethodSystemName = "", int storeId = 0)
        {
            // A single request is built from the shipping origin address with every cart item;
            // nopCommerce builds one request per warehouse when items ship from several and leaves
            // out items that need no shipping.
            var origin = _addressRepository.Table.FirstOrDefault(a => a.Id == _shippingSettings.ShippingOriginAddressId);
            var request = new GetShippingOptionRequest
            {
                Customer = customer!, ShippingAddress = shippingAddress, StoreId = storeId,
                CountryFrom = _countryRepository.Table.AsEnumerable().FirstOrDefault(c => c.Id == origin?.CountryId)!,
                ZipPostalCodeFrom = origin?.ZipPostalCode!
            };
            foreach (var item in cart)
                request.Items.Add(new GetShippingOptionRequest.PackageItem(item, _productRepository.Table.First(p => p.Id == item.ProductId)));

            var result = new GetShippingOptionResponse();
            foreach (var plugin in await _shippingPluginManager.LoadActivePluginsAsync(customer, storeId,
                         string.IsNullOrEmpty(allowedShippingRateComputationMethodSystemName) ? null : allowedShippingRateComputationMethodSystemName))
            {
                var response = await plugin.GetShippingOptionsAsync(request);
                foreach (var option in response.ShippingOptions)
                {
                    option.ShippingRateComputationMethodSystemName = plugin.PluginDescriptor.SystemName;
                    result.ShippingOptions.Add(option);
                }
                foreach (var error in response.Errors)
                    result.AddError(error);
            }
            // Every plugin's errors are kept beside the options found; nopCommerce drops the
            // errors when any option came back and adds its own error when neither options nor
            // errors did.
            result.ShippingOptions = result.ShippingOptions.OrderBy(o => o.DisplayOrder ?? int.MaxValue).ToList();
            return result;
        }
    }
}

namespace Nop.Services.Shipping.Pickup
{
    public partial class GetPickupPointsResponse
    {
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();

        public void AddError(string error) => Errors.Add(error);
    }

    /// <summary>
    /// A plugin that offers places where the customer collects the order.
    /// </summary>
    public partial interface IPickupPointProvider : IPlugin
    {
        Task<GetPickupPointsResponse> GetPickupPointsAsync(IList<ShoppingCartItem> cart, Address address);
    }

    public interface IPickupPluginManager
    {
        Task<IList<IPickupPointProvider>> LoadActivePluginsAsync(Customer? customer = null, int storeId = 0, string? systemName = null);
    }

    /// <summary>
    /// The installed pickup point providers listed as active in ShippingSettings.
    /// </summary>
    public partial class PickupPluginManager : IPickupPluginManager
    {
        private readonly IPluginService _pluginService;
        private readonly ISettingService _settingService;

        public PickupPluginManager(IPluginService pluginService, ISettingService settingService)
        {
            _pluginService = pluginService;
            _settingService = settingService;
        }

        public virtual async Task<IList<IPickupPointProvider>> LoadActivePluginsAsync(Customer? customer = null, int storeId = 0, string? systemName = null)
        {
            // As in the shipping manager, the customer goes unused and no customer or store
            // filtering happens, unlike nopCommerce.
            var active = (await _settingService.LoadSettingAsync<ShippingSettings>(storeId)).ActivePickupPointProviderSystemNames;
            return (await _pluginService.GetPluginsAsync<IPickupPointProvider>())
                .Where(p => active.Contains(p.PluginDescriptor.SystemName, StringComparer.InvariantCultureIgnoreCase) &&
                            (systemName == null || p.PluginDescriptor.SystemName.Equals(systemName, StringComparison.InvariantCultureIgnoreCase)))
                .ToList();
        }
    }
}

namespace Nop.Services.Shipping.Tracking
{
    public partial class ShipmentStatusEvent
    {
        public string EventName { get; set; }
        public string Location { get; set; }
        public string Status { get; set; }
        public string CountryCode { get; set; }
        public DateTime? Date { get; set; }
    }

    /// <summary>
    /// Where a shipment can be followed, and what has happened to it.
    /// </summary>
    public partial interface IShipmentTracker
    {
        Task<string> GetUrlAsync(string trackingNumber, Shipment? shipment = null);
        Task<IList<ShipmentStatusEvent>> GetShipmentEventsAsync(string trackingNumber, Shipment? shipment = null);
    }
}
