/*
 * Carries one address as nullable strings; the parameterized constructor fills every field except
 * CustomerID, which stays null until set separately.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;

public sealed class AddressDTO
{
    public string? CustomerID { get; set; }
    public string? Street { get; set; }
    public string? City { get; set; }
    public string? ZipCode { get; set; }
    public string? CountryCode { get; set; }
    public string? CountryName { get; set; }
    public string? StateProvince { get; set; }
    public string? Region { get; set; }

    public AddressDTO() { }

    /// <summary>
    /// Arguments map to the properties of the same name. Region is assigned twice with the same
    /// value, so the second assignment changes nothing.
    /// </summary>
    public AddressDTO(string street, string city, string zipcode, string countryCode, string countryName, string stateProvince, string region)
    {
        Street = street;
        City = city;
        ZipCode = zipcode;
        CountryCode = countryCode;
        CountryName = countryName;
        Region = region;
        StateProvince = stateProvince;
        Region = region;
    }
}
