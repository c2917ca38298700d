/*
 * Defines the JSON shapes accepted by the customer sync endpoint: a customer record, the envelope
 * that bundles customer lists with shipping addresses and ID mappings, and an ID pair used for OZ
 * mapping.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs
{
    public class CustomerDTO
    {
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        
        /// <summary>
        /// Code and ID are the only required fields; a record missing either fails model
        /// validation, and the whole request gets a 400.
        /// </summary>
        [Required]
        public string Code { get; set; }
        
        [Required]
        public string ID { get; set; }
        public string ParentID { get; set; }

        public string BillingStreet { get; set; }
        public string BillingCity { get; set; }
        public string BillingZipCode { get; set; }
        public string BillingCountryCode { get; set; }
        public string BillingCountryName { get; set; }
        public string ShippingStreet { get; set; }
        public string ShippingCity { get; set; }
        public string ShippingZipCode { get; set; }
        public string ShippingCountryCode { get; set; }
        public string ShippingCountryName { get; set; }
        public string ICO { get; set; }
        public string DIC { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Nullable, so an omitted value stays null and can be told apart from an explicit false.
        /// </summary>
        public bool? IsOZ { get; set; }
        public bool? IsActive { get; set; }
        public string StateProvince { get; set; }
        public string Region { get; set; }
    }

    public sealed class EnvelopeCustomerDTO
    {
        public List<CustomerDTO> Customers { get; set; }
        public List<AddressDTO> ShippingAddresses { get; set; }
        public List<CustomerDTO> OZs { get; set; }
        public List<OZMappingDTO> OZMapping {  get; set; }
        /// <summary>
        /// Lists start empty, so a JSON body that omits one of them yields an empty list rather
        /// than null; an explicit null in the body still replaces it.
        /// </summary>
        public EnvelopeCustomerDTO()
        {
            Customers = new List<CustomerDTO>();
            ShippingAddresses = new List<AddressDTO>();
            OZs = new List<CustomerDTO>();
            OZMapping = new List<OZMappingDTO>();
        }
    }

    public sealed class OZMappingDTO
    {
        public string CustomerOZID { get; set; }
        public string AssignedCustomerID { get; set; }
    }
}
