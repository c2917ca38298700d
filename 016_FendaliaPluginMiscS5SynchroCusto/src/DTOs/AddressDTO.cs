/*
 * Turns a CustomerDTO's address data into a list of AddressDTO values. The five-argument
 * constructor fills every field except CustomerID, which stays Guid.Empty unless set afterwards.
 */
namespace Fendalia.Plugin.Misc.S5SynchroCustomer.DTOs;

public sealed class AddressDTO
{
    public Guid CustomerID { get; set; }
    public string Street { get; set; }
    public string City { get; set; }
    public string ZipCode { get; set; }
    public string CountryCode { get; set; }
    public string CountryName { get; set; }

    public AddressDTO() { }

    public AddressDTO(string street, string city, string zipcode, string countryCode, string countryName)
    {
        Street = street;
        City = city;
        ZipCode = zipcode;
        CountryCode = countryCode;
        CountryName = countryName;
    }

    public static List<AddressDTO> CreateAddressList(CustomerDTO customerDTO)
    {
        List<AddressDTO> addresses = [];

        // The flat shipping fields count as an address only when street, city and zip are all
        // non-empty. Country code and name may be missing.
        if (!string.IsNullOrEmpty(customerDTO.ShippingStreet) &&
            !string.IsNullOrEmpty(customerDTO.ShippingCity) &&
            !string.IsNullOrEmpty(customerDTO.ShippingZipCode))
        {
            addresses.Add(new AddressDTO(customerDTO.ShippingStreet, customerDTO.ShippingCity, customerDTO.ShippingZipCode, customerDTO.ShippingCountryCode, customerDTO.ShippingCountryName));
        }

        // When the flat address exists it comes first in the list. AddRange throws if
        // ShippingAddresses is null.
        addresses.AddRange(customerDTO.ShippingAddresses);

        return addresses;
    }
}
