/*
 * Lookup contract used by AresFormController and bound to AresLookupService as a typed HttpClient
 * in AresStartup.
 */
using Fendalia.Plugin.Misc.Ares.Api.DTOs;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.Ares.Services.Interfaces;

public interface IAresLookupService
{

    Task<AresLookupResult> LookupByIcoOrVatAsync(string? ico, string? vat);
    Task<AresCompanyDto?> GetByIcoAsync(string ico);
}
