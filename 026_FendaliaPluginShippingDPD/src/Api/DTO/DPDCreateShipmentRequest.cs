/*
 * Describes the shipment-creation payload: shipment type, ordering customer, references, receiver,
 * sender, payer, declared sender, services, an array of parcels and a source system id. Receiver,
 * Sender and Declaredsender share the Info and Address shapes, and Payer reuses Customer. Each
 * Parcel reuses References for its own ref1. No JsonProperty attributes are set, so the JSON keys
 * follow the lowercase property names as written, subject to the serializer's settings.
 */
namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

public class DPDCreateShipmentRequest
{
    public string shipmentType { get; set; }
    public Customer customer { get; set; }
    public References references { get; set; }
    public Receiver receiver { get; set; }
    public Sender sender { get; set; }
    public Payer payer { get; set; }
    public Declaredsender declaredSender { get; set; }
    public Services services { get; set; }
    /// <summary>
    /// An array, so the parcel count is fixed when the request is built; each entry carries its own
    /// weight and references.
    /// </summary>
    public Parcel[] parcels { get; set; }
    public Source source { get; set; }
}

public class Customer
{
    public string dsw { get; set; }
    public int id { get; set; }
}

public class References
{
    public string ref1 { get; set; }
}

public class Receiver
{
    public Info info { get; set; }
    public Address address { get; set; }
}

public class Sender
{
    public Info info { get; set; }
    public Address address { get; set; }
}

public class Info
{
    public string name1 { get; set; }
    public string name2 { get; set; }
    public Contact contact { get; set; }
}

public class Contact
{
    public string person { get; set; }
    public string phone { get; set; }
    public string email { get; set; }
}

public class Address
{
    public string street { get; set; }
    public string postalCode { get; set; }
    public string city { get; set; }
    public string houseNumber { get; set; }
    public Country country { get; set; }
}

public class Country
{
    public string isoAlpha3 { get; set; }
}

public class Payer
{
    public Customer customer { get; set; }
}

public class Declaredsender
{
    public Info info { get; set; }
    public Address address { get; set; }
}

public class Services
{
    public string serviceCode { get; set; }
    public string serviceCombination { get; set; }
    public Cashondelivery cashOnDelivery { get; set; }
    public string pickupPoint { get; set; }
    public bool shopToShop { get; set; }
    public bool notification { get; set; }
}

public class Cashondelivery
{
    /// <summary>
    /// Held as an int, so the amount is a whole number. Any conversion or rounding from a decimal
    /// price must happen before it is set.
    /// </summary>
    public int amountCents { get; set; }
    public string currency { get; set; }
    public string payment { get; set; }
    public string variableSymbol { get; set; }
    public Account account { get; set; }
}

public class Account
{
    public Domestic domestic { get; set; }
}

public class Domestic
{
    public string bankCode { get; set; }
    public string bankName { get; set; }
    public string accountNumber { get; set; }
    public string accountName { get; set; }
}

public class Parcel
{
    /// <summary>
    /// Whole grams as an int; a fraction of a gram cannot be carried.
    /// </summary>
    public int weightGrams { get; set; }
    public References references { get; set; }
}

public class Source
{
    public string systemId { get; set; }
}
