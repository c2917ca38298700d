/*
 * Holds the JSON shapes exchanged with DPD for pickup orders. The request names a customer address
 * by It4emId, a parcel by number and a customer by Dsw, and adds an optional arbitrary address, a
 * date string and a note. The per-item response echoes those specs with a status code and text. A
 * cancel response carries the pickup id, and an error body carries code, message and description.
 * Every property has a JsonProperty attribute, so the camelCase JSON keys stay fixed whatever the
 * C# names are. The nested arbitrary-address objects are created on construction, so callers can
 * set deep fields such as Address.Country.IsoAlpha3 without building the parents first.
 */
namespace Fendalia.Plugin.Shipping.DPD.Api.DTO
{
    public class DPDCancelPickupOrderResponse
    {
        [Newtonsoft.Json.JsonProperty("pickupId")]
        public long PickupId { get; set; }
    }

    /// <summary>
    /// The reference properties of the request start null; only the arbitrary address chain
    /// pre-allocates its children. A request must therefore create CustomerAddress, Parcel and
    /// Customer itself when it uses them.
    /// </summary>
    public class DPDCreatePickupOrderRequest
    {
        [Newtonsoft.Json.JsonProperty("customerAddress")]
        public DPDPickupCustomerAddressRef CustomerAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("parcel")]
        public DPDPickupParcelRef Parcel { get; set; }

        [Newtonsoft.Json.JsonProperty("customer")]
        public DPDPickupCustomerRef Customer { get; set; }

        [Newtonsoft.Json.JsonProperty("arbitraryAddress")]
        public DPDPickupArbitraryAddress ArbitraryAddress { get; set; }

        /// <summary>
        /// Kept as a string, so no date conversion or format check happens here; the caller
        /// supplies the exact text sent to the API.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("date")]
        public string Date { get; set; }

        [Newtonsoft.Json.JsonProperty("note")]
        public string Note { get; set; }
    }

    public class DPDPickupCustomerAddressRef
    {
        [Newtonsoft.Json.JsonProperty("it4emId")]
        public long It4emId { get; set; }
    }

    public class DPDPickupParcelRef
    {
        [Newtonsoft.Json.JsonProperty("parcelNumber")]
        public string ParcelNumber { get; set; }
    }

    public class DPDPickupCustomerRef
    {
        [Newtonsoft.Json.JsonProperty("dsw")]
        public string Dsw { get; set; }
    }

    public class DPDPickupArbitraryAddress
    {
        [Newtonsoft.Json.JsonProperty("info")]
        public DPDPickupAddressInfo Info { get; set; } = new DPDPickupAddressInfo();

        [Newtonsoft.Json.JsonProperty("address")]
        public DPDPickupAddress Address { get; set; } = new DPDPickupAddress();
    }

    public class DPDPickupAddressInfo
    {
        [Newtonsoft.Json.JsonProperty("name1")]
        public string Name1 { get; set; }

        [Newtonsoft.Json.JsonProperty("name2")]
        public string Name2 { get; set; }

        [Newtonsoft.Json.JsonProperty("contact")]
        public DPDPickupContact Contact { get; set; } = new DPDPickupContact();
    }

    public class DPDPickupContact
    {
        [Newtonsoft.Json.JsonProperty("person")]
        public string Person { get; set; }

        [Newtonsoft.Json.JsonProperty("phone")]
        public string Phone { get; set; }

        [Newtonsoft.Json.JsonProperty("email")]
        public string Email { get; set; }
    }

    public class DPDPickupAddress
    {
        [Newtonsoft.Json.JsonProperty("street")]
        public string Street { get; set; }

        [Newtonsoft.Json.JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [Newtonsoft.Json.JsonProperty("city")]
        public string City { get; set; }

        [Newtonsoft.Json.JsonProperty("houseNumber")]
        public string HouseNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("country")]
        public DPDPickupCountry Country { get; set; } = new DPDPickupCountry();
    }

    public class DPDPickupCountry
    {
        [Newtonsoft.Json.JsonProperty("isoAlpha3")]
        public string IsoAlpha3 { get; set; }
    }

    /// <summary>
    /// StatusCode, StatusText and Specs start non-null. A response item whose JSON leaves those
    /// keys out therefore reads back as empty strings and an empty specs object rather than null.
    /// </summary>
    public class DPDCreatePickupOrderResponseItem
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public long Id { get; set; }

        [Newtonsoft.Json.JsonProperty("specs")]
        public DPDCreatePickupOrderSpecs Specs { get; set; } = new DPDCreatePickupOrderSpecs();

        [Newtonsoft.Json.JsonProperty("statusCode")]
        public string StatusCode { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("statusText")]
        public string StatusText { get; set; } = string.Empty;
    }

    public class DPDCreatePickupOrderSpecs
    {
        [Newtonsoft.Json.JsonProperty("customerAddress")]
        public DPDPickupCustomerAddressRef CustomerAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("date")]
        public string Date { get; set; } = string.Empty;

        [Newtonsoft.Json.JsonProperty("note")]
        public string Note { get; set; } = string.Empty;
    }

    /// <summary>
    /// None of these fields has a default, so each is null when the error body leaves it out.
    /// </summary>
    public class DPDGeoApiErrorResponse
    {
        [Newtonsoft.Json.JsonProperty("code")]
        public string Code { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }

        [Newtonsoft.Json.JsonProperty("description")]
        public string Description { get; set; }
    }
}
