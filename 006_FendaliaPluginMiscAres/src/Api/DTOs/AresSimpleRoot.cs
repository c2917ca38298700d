/*
 * Internal shapes that System.Text.Json fills from the register's JSON through JsonHelper.Parse.
 * Each property is bound by its attribute, and JSON members these classes do not declare are
 * ignored. AresLookupService maps the result onto AresCompanyDto.
 */
using System.Text.Json.Serialization;

namespace Fendalia.Plugin.Misc.Ares.Api.DTOs;

internal class AresSimpleRoot
{
    [JsonPropertyName("ico")] public string? Ico { get; set; }
    [JsonPropertyName("obchodniJmeno")] public string? ObchodniJmeno { get; set; }
    [JsonPropertyName("sidlo")] public AresSimpleAddress? Sidlo { get; set; }
    [JsonPropertyName("pravniForma")] public string? PravniForma { get; set; }
    [JsonPropertyName("dic")] public string? Dic { get; set; }
    [JsonPropertyName("datumVzniku")] public DateTime? DatumVzniku { get; set; }
    [JsonPropertyName("datumAktualizace")] public DateTime? DatumAktualizace { get; set; }
    [JsonPropertyName("seznamRegistraci")] public AresRegistrations? SeznamRegistraci { get; set; }
}

internal class AresRegistrations
{
    /// <summary>
    /// GetByIcoAsync sets VatPayer only when this equals AKTIVNI, ignoring case.
    /// </summary>
    [JsonPropertyName("stavZdrojeDph")] public string? StavZdrojeDph { get; set; }
}

internal class AresSimpleAddress
{
    [JsonPropertyName("kodStatu")] public string? KodStatu { get; set; }
    [JsonPropertyName("nazevObce")] public string? NazevObce { get; set; }
    [JsonPropertyName("nazevUlice")] public string? NazevUlice { get; set; }
    /// <summary>
    /// If the response sends any of these int? fields as a JSON string, default deserialization
    /// throws and JsonHelper.Parse returns null, so the lookup reports the company as not found.
    /// </summary>
    [JsonPropertyName("cisloDomovni")] public int? CisloDomovni { get; set; }
    [JsonPropertyName("cisloOrientacni")] public int? CisloOrientacni { get; set; }
    [JsonPropertyName("psc")] public int? Psc { get; set; }
    [JsonPropertyName("textovaAdresa")] public string? TextovaAdresa { get; set; }
}
