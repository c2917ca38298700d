/*
 * Looks up a company in the public ARES register. LookupByIcoOrVatAsync picks an ICO from the
 * input, calls GetByIcoAsync, maps the country code to a store country id and wraps the result in
 * an AresLookupResult, turning exceptions into failure messages. GetByIcoAsync validates the ICO,
 * sends one GET request, parses the body through JsonHelper and builds an AresCompanyDto with the
 * helper formatters.
 */
using System.Net.Http.Json;
using Microsoft.Net.Http.Headers;
using Nop.Services.Directory;
using Nop.Services.Logging;

using System.Text.Json;

using Fendalia.Plugin.Misc.Ares.Services.Interfaces;
using Fendalia.Plugin.Misc.Ares.Api.DTOs;
using Fendalia.Plugin.Misc.Ares.Infrastructure;
using Fendalia.Plugin.Misc.Ares.Services.Helpers;

namespace Fendalia.Plugin.Misc.Ares.Services.Implementations;

internal class AresLookupService : IAresLookupService
{

    #region Fields

    private readonly ILogger _logger;
    private readonly HttpClient _httpClient;
    private readonly ICountryService _countryService;

    #endregion


    #region Ctor
    public AresLookupService(ILogger logger, HttpClient httpClient, ICountryService countryService)
    {
        _logger = logger;
        _httpClient = httpClient;
        _countryService = countryService;
    }

    #endregion

    public async Task<AresCompanyDto?> GetByIcoAsync(string ico)
    {
        if (string.IsNullOrWhiteSpace(ico))
            throw new ArgumentException("ICO is required", nameof(ico));

        // Cleaning before validation lets input such as " 123 456/78 " pass as 12345678.
        ico = IcoFormatHelper.CleanIco(ico);
        if (!IcoFormatHelper.IsValidCzechIco(ico))
            throw new ArgumentException("ICO must be 8 digits", nameof(ico));
        string url = $"{AresDefaults.AresBaseUrl}/{Uri.EscapeDataString(ico)}";

        using var req = new HttpRequestMessage(HttpMethod.Get, url);
        req.Headers.Accept.ParseAdd("application/json");

        var response = await _httpClient.SendAsync(req);

        // Any non-success status, including not found, is logged and returns null instead of
        // throwing.
        if (!response.IsSuccessStatusCode)
        {
            await _logger.ErrorAsync($"ARES lookup failed for IČO {ico}. Status {(int)response.StatusCode}");
            return null;
        }

        var json = await response.Content.ReadAsStringAsync();
        var dto = JsonHelper.Parse(json);
        // An unparseable body also returns null, so callers cannot tell it apart from a missing
        // company.
        if (dto == null) return null;

        // A blank DIČ becomes null, and the seat address comes from Sidlo with number and
        // postal-code formatting.
        return new AresCompanyDto
        {
            CompanyName = dto.ObchodniJmeno,
            ICO = dto.Ico ?? ico,
            DIC = string.IsNullOrWhiteSpace(dto.Dic) ? null : dto.Dic,

            Street = dto.Sidlo?.NazevUlice,
            HouseNumber = HouseNumberHelper.ComposeHouseNumber(dto.Sidlo?.CisloDomovni, dto.Sidlo?.CisloOrientacni),
            City = dto.Sidlo?.NazevObce,
            ZipPostalCode = ZipCodeHelper.FormatZip(dto.Sidlo?.Psc),
            CountryIso2 = string.IsNullOrWhiteSpace(dto.Sidlo?.KodStatu) ? "CZ" : dto.Sidlo!.KodStatu,

            LegalForm = dto.PravniForma,
            VatPayer = string.Equals(dto.SeznamRegistraci?.StavZdrojeDph, "AKTIVNI", StringComparison.OrdinalIgnoreCase),
            VatRegistrationDate = null
        };
    }

    public async Task<AresLookupResult> LookupByIcoOrVatAsync(string? ico, string? vat)
    {
        // A non-blank ico takes precedence and is passed on uncleaned, because GetByIcoAsync
        // cleans and validates it; otherwise an ICO is derived from vat, so CZ12345678 gives
        // 12345678.
        var cleanIco = !string.IsNullOrWhiteSpace(ico)
            ? ico
            : IcoFormatHelper.TryDeriveIcoFromVat(vat);

        // Blank input, or a VAT number that is not CZ followed by eight digits, ends here without
        // an HTTP call.
        if (string.IsNullOrWhiteSpace(cleanIco))
            return AresLookupResult.Fail("Zadejte IČO nebo české DIČ (CZ…).");

        try
        {
            var found = await GetByIcoAsync(cleanIco);
            if (found is null)
                return AresLookupResult.Fail("Subjekt nenalezen.");

            int? countryId = null;
            // countryId stays null when the store has no country with that ISO code.
            if (!string.IsNullOrWhiteSpace(found.CountryIso2))
            {
                var country = await _countryService.GetCountryByTwoLetterIsoCodeAsync(found.CountryIso2);
                if (country != null) countryId = country.Id;
            }

            var payload = new
            {
                companyName = found.CompanyName,
                ico = found.ICO,
                dic = found.DIC,
                street = found.Street,
                houseNumber = found.HouseNumber,   // "619/4"
                city = found.City,
                zip = found.ZipPostalCode,
                isoCode = found.CountryIso2,
                countryId
            };

            return AresLookupResult.Ok(payload);
        }
        catch (ArgumentException ex)
        {
            // Validation errors from GetByIcoAsync, such as an ICO that is not eight digits, send
            // their message to the user.
            return AresLookupResult.Fail(ex.Message);
        }
        catch (Exception)
        {
            // Network errors and the client timeout end up here.
            return AresLookupResult.Fail("Dočasný problém na straně ARES. Zkuste to prosím znovu.");
        }
    }
}
