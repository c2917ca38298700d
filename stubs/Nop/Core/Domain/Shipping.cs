// Stand-in for the shop host's shipping entities.
namespace Nop.Core.Domain.Shipping;

public enum ShippingStatus
{
    ShippingNotRequired = 10,
    NotYetShipped = 20,
    PartiallyShipped = 25,
    Shipped = 30,
    Delivered = 40
}

public partial class Warehouse : BaseEntity
{
    public string Name { get; set; }
    public string AdminComment { get; set; }
    public int AddressId { get; set; }
}

/// <summary>
/// A way to ship offered at checkout by a shipping plugin.
/// </summary>
public partial class ShippingOption
{
    public string ShippingRateComputationMethodSystemName { get; set; }
    public decimal Rate { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsPickupInStore { get; set; }
    public int? DisplayOrder { get; set; }
}

/// <summary>
/// A place where the customer collects the order, offered by a pickup point provider.
/// </summary>
public partial class PickupPoint
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ProviderSystemName { get; set; }
    public string Address { get; set; }
    public string City { get; set; }
    public string ZipPostalCode { get; set; }
    public string CountryCode { get; set; }
    public decimal PickupFee { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class Shipment : BaseEntity
{
    public int OrderId { get; set; }
    public string TrackingNumber { get; set; }
    public decimal? TotalWeight { get; set; }
    public DateTime? ShippedDateUtc { get; set; }
    public DateTime? DeliveryDateUtc { get; set; }
    public DateTime? ReadyForPickupDateUtc { get; set; }
    public string AdminComment { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

public partial class DeliveryDate : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
{
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class ShippingMethod : BaseEntity
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class ShippingSettings : Nop.Core.Configuration.ISettings
{
    public List<string> ActiveShippingRateComputationMethodSystemNames { get; set; } = new();
    public List<string> ActivePickupPointProviderSystemNames { get; set; } = new();

    /// <summary>
    /// The address goods are shipped from.
    /// </summary>
    public int ShippingOriginAddressId { get; set; }
}
