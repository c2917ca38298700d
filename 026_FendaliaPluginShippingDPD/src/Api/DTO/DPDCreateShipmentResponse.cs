/*
 * Receives the created shipment as DPD returns it: numeric id, type, customer, four reference
 * slots, parcels and the chosen services. Each DpdParcel holds a main and a back parcel number, a
 * printed flag and its weight. The selected services mirror the request's notification,
 * shop-to-shop, pickup point and cash-on-delivery options. The PascalCase names carry no
 * JsonProperty attributes, so matching them to the JSON keys depends on how the serializer handles
 * names.
 */
using System.Collections.Generic;

namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public class DPDCreateShipmentResponse
{
    public long Id { get; set; }
    public string ShipmentType { get; set; }
    public DpdCustomer Customer { get; set; }
    public DpdReferences References { get; set; }
    /// <summary>
    /// Has no initializer, so it is null when the response has no parcels key.
    /// </summary>
    public List<DpdParcel> Parcels { get; set; }
    public DpdServices Services { get; set; }
}

public class DpdCustomer
{
    public string DSW { get; set; }
}

public class DpdReferences
{
    public string Ref1 { get; set; }
    public string Ref2 { get; set; }
    public string Ref3 { get; set; }
    public string Ref4 { get; set; }
}

public class DpdParcel
{
    public DpdParcelNumbers ParcelNumbers { get; set; }
    public bool IsPrinted { get; set; }
    public int WeightGrams { get; set; }
}

public class DpdParcelNumbers
{
    public string Main { get; set; }
    public string Back { get; set; }
}

public class DpdServices
{
    public string ServiceCode { get; set; }
    public string ServiceCombination { get; set; }
    public DpdSelectedServices SelectedServices { get; set; }
}

public class DpdSelectedServices
{
    public bool Notification { get; set; }
    public bool ShopToShop { get; set; }
    public bool ShopToHome { get; set; }
    public string PickupPoint { get; set; }
    public DpdCashOnDelivery CashOnDelivery { get; set; }
}

public class DpdCashOnDelivery
{
    public int AmountCents { get; set; }
    public string Currency { get; set; }
    public string Payment { get; set; }
    public string VariableSymbol { get; set; }
}
