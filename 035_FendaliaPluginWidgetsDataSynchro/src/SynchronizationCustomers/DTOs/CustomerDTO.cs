/*
 * Carries one customer record as received in an EnvelopeCustomerDTO: name and contact fields, Code
 * and ID marked required, an optional ParentID, parallel billing and shipping address fields that
 * AddressDTO.CreateAddressList reads, ICO and DIC, login fields, and the IsOZ flag with two Oz
 * strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.DTOs
{
    public class CustomerDTO
    {
        public string? Name { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? PhoneNumber { get; set; }

        /// <summary>
        /// [Required] applies only where data-annotation validation runs; the type stays nullable,
        /// so code reading Code or ID still has to expect null.
        /// </summary>
        [Required]
        public string? Code { get; set; }

        [Required]
        public string? ID { get; set; }

        public string? ParentID { get; set; }

        public string? BillingStreet { get; set; }
        public string? BillingCity { get; set; }
        public string? BillingZipCode { get; set; }
        public string? BillingCountryCode { get; set; }
        public string? BillingCountryName { get; set; }

        public string? ShippingStreet { get; set; }
        public string? ShippingCity { get; set; }
        public string? ShippingZipCode { get; set; }
        public string? ShippingCountryCode { get; set; }
        public string? ShippingCountryName { get; set; }

        public string? ICO { get; set; }
        public string? DIC { get; set; }
        public string? UserName { get; set; }

        public string? Email { get; set; }
        public string? Password { get; set; }

        public bool? IsOZ { get; set; }
        public string? OzIdentifikace { get; set; }
        public string? OzPrirazeni { get; set; }

    }
}
