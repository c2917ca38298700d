/*
 * Flat company record that AresLookupService.GetByIcoAsync builds from a parsed register response
 * and then reshapes into the lookup payload.
 */
namespace Fendalia.Plugin.Misc.Ares.Api.DTOs;

public class AresCompanyDto
{
    public string CompanyName { get; set; } = null!;
    public string ICO { get; set; } = null!;
    public string? DIC { get; set; }

    public string? Street { get; set; }
    public string? HouseNumber { get; set; }
    public string? City { get; set; }
    public string? ZipPostalCode { get; set; }
    /// <summary>
    /// Set to "CZ" when the response has no country code.
    /// </summary>
    public string? CountryIso2 { get; set; }

    public string? LegalForm { get; set; }
    public bool VatPayer { get; set; }
    public DateTime? VatRegistrationDate { get; set; }
}
