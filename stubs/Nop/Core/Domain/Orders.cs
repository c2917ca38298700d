// Stand-in for the shop host's order entities.
namespace Nop.Core.Domain.Orders;

public partial class Order : BaseEntity, Nop.Core.Domain.Common.ISoftDeletedEntity
{
    public Guid OrderGuid { get; set; }
    public string CustomOrderNumber { get; set; }
    public int StoreId { get; set; }
    public int CustomerId { get; set; }
    public int BillingAddressId { get; set; }
    public int? ShippingAddressId { get; set; }
    public int? PickupAddressId { get; set; }
    public int OrderStatusId { get; set; }
    public int ShippingStatusId { get; set; }
    public int PaymentStatusId { get; set; }
    public string PaymentMethodSystemName { get; set; }
    public string CustomerCurrencyCode { get; set; }
    public decimal CurrencyRate { get; set; }
    public int CustomerTaxDisplayTypeId { get; set; }
    public string VatNumber { get; set; }
    public decimal OrderSubtotalInclTax { get; set; }
    public decimal OrderSubtotalExclTax { get; set; }
    public decimal OrderShippingInclTax { get; set; }
    public decimal OrderShippingExclTax { get; set; }
    public decimal PaymentMethodAdditionalFeeInclTax { get; set; }
    public decimal PaymentMethodAdditionalFeeExclTax { get; set; }
    public decimal OrderTax { get; set; }
    public decimal OrderTotal { get; set; }
    public decimal RefundedAmount { get; set; }
    public string CheckoutAttributeDescription { get; set; }
    public int CustomerLanguageId { get; set; }
    public string ShippingMethod { get; set; }
    public string ShippingRateComputationMethodSystemName { get; set; }

    /// <summary>
    /// Extra values collected at checkout, as XML.
    /// </summary>
    public string CustomValuesXml { get; set; }
    public DateTime? PaidDateUtc { get; set; }
    public bool Deleted { get; set; }
    public DateTime CreatedOnUtc { get; set; }

    public OrderStatus OrderStatus
    {
        get => (OrderStatus)OrderStatusId;
        set => OrderStatusId = (int)value;
    }

    public Nop.Core.Domain.Payments.PaymentStatus PaymentStatus
    {
        get => (Nop.Core.Domain.Payments.PaymentStatus)PaymentStatusId;
        set => PaymentStatusId = (int)value;
    }

    public Nop.Core.Domain.Shipping.ShippingStatus ShippingStatus
    {
        get => (Nop.Core.Domain.Shipping.ShippingStatus)ShippingStatusId;
        set => ShippingStatusId = (int)value;
    }
}

public partial class OrderItem : BaseEntity
{
    public int OrderId { get; set; }
    public int ProductId { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPriceInclTax { get; set; }
    public decimal UnitPriceExclTax { get; set; }
    public decimal PriceInclTax { get; set; }
    public decimal PriceExclTax { get; set; }
    public decimal DiscountAmountInclTax { get; set; }
    public decimal DiscountAmountExclTax { get; set; }
    public string AttributeDescription { get; set; }
    public string AttributesXml { get; set; }
    public decimal? ItemWeight { get; set; }
}

public enum OrderStatus
{
    Pending = 10,
    Processing = 20,
    Complete = 30,
    Cancelled = 40
}

/// <summary>
/// Published by the host when an order's status changes.
/// </summary>
public partial class OrderStatusChangedEvent
{
    public OrderStatusChangedEvent(Order order, OrderStatus previousOrderStatus)
    {
        Order = order;
        PreviousOrderStatus = previousOrderStatus;
    }

    public Order Order { get; }
    public OrderStatus PreviousOrderStatus { get; }
}

public enum ShoppingCartType
{
    ShoppingCart = 1,
    Wishlist = 2
}

public partial class ShoppingCartItem : BaseEntity
{
    public int StoreId { get; set; }
    public int ShoppingCartTypeId { get; set; }
    public int CustomerId { get; set; }
    public int ProductId { get; set; }
    public string AttributesXml { get; set; }
    public int Quantity { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }

    public ShoppingCartType ShoppingCartType
    {
        get => (ShoppingCartType)ShoppingCartTypeId;
        set => ShoppingCartTypeId = (int)value;
    }
}

/// <summary>
/// Published by the host once an order has been placed.
/// </summary>
public partial class OrderPlacedEvent
{
    public OrderPlacedEvent(Order order)
    {
        Order = order;
    }

    public Order Order { get; }
}

public partial class OrderSettings : Nop.Core.Configuration.ISettings
{
}

public partial class RewardPointsSettings : Nop.Core.Configuration.ISettings
{
    public bool Enabled { get; set; }
}
