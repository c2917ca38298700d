/*
 * Holds the address and contact details for a courier pickup. The three name fields may be null.
 * Email, phone, street, house number, city and zip start as empty strings, never null.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Api.Models
{
    public sealed class PacketaPickupAddressModel
    {
        public string? CompanyName { get; set; }
        public string? PersonName { get; set; }
        public string? PersonSurname { get; set; }

        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string Street { get; set; } = "";
        public string HouseNumber { get; set; } = "";
        public string City { get; set; } = "";
        public string Zip { get; set; } = "";
    }
}
