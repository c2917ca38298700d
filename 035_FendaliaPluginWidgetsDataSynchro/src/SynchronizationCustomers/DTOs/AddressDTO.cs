/*
 * Holds one postal address and builds a customer's address list from a CustomerDTO's shipping
 * fields plus separately supplied addresses.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.DTOs
{
    public sealed class AddressDTO
    {
        public string CustomerID { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string? ZipCode { get; set; }
        public string? CountryCode { get; set; }
        public string? CountryName { get; set; }

        public AddressDTO() { }
        /// <summary>
        /// CustomerID is not set here and stays null for addresses built by this constructor.
        /// </summary>
        public AddressDTO(string street, string city, string zipcode, string countryCode, string countryName)
        {
            Street = street;
            City = city;
            ZipCode = zipcode;
            CountryCode = countryCode;
            CountryName = countryName;
        }

        /// <summary>
        /// Passing null addresses makes AddRange throw ArgumentNullException. Example: complete
        /// shipping fields plus two supplied addresses give three entries, with the shipping one
        /// first.
        /// </summary>
        public static List<AddressDTO> CreateAddressList(CustomerDTO customerDTO, List<AddressDTO> addresses)
        {
            var list = new List<AddressDTO>();
            // The shipping address is used only when street, city and zip are all non-empty;
            // country code and name may be null.
            if (!string.IsNullOrEmpty(customerDTO.ShippingStreet) && !string.IsNullOrEmpty(customerDTO.ShippingCity) && !string.IsNullOrEmpty(customerDTO.ShippingZipCode))
            {
                var mainAddress = new AddressDTO(
                        customerDTO.ShippingStreet,
                        customerDTO.ShippingCity,
                        customerDTO.ShippingZipCode,
                        customerDTO.ShippingCountryCode,
                        customerDTO.ShippingCountryName
                        );
                list.Add(mainAddress);
            }
            list.AddRange(addresses);
            // Reached only when nothing was added above, so the returned list always holds at
            // least one entry, with city, zip and country taken from the billing fields.
            if (list.Count == 0)
            {
                var mainAddress = new AddressDTO(
                        customerDTO.ShippingStreet, //nebude se řešit, zakaznici zadávají adresu do polí billing street,city atd.
                        customerDTO.BillingCity,
                        customerDTO.BillingZipCode,
                        customerDTO.BillingCountryCode,
                        customerDTO.BillingCountryName
                        );
                list.Add(mainAddress);
            }
            return list;
        }
    }
}
