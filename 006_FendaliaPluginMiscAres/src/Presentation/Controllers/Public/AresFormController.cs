/*
 * Public endpoint that takes an ICO or a VAT number, forwards both to LookupByIcoOrVatAsync and
 * returns the AresLookupResult as JSON, with success or failure carried in the body.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.Ares.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.Ares.Presentation.Controllers.Public;

public class AresFormController : BasePluginController
{
    private readonly IAresLookupService _aresLookupService;

    public AresFormController(IAresLookupService aresLookupService) => _aresLookupService = aresLookupService;

    /// <summary>
    /// When ico is not blank, vat is ignored.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetByIco(string? ico, string? vat = null)
    {
        var result = await _aresLookupService.LookupByIcoOrVatAsync(ico, vat);
        return Json(result); // 200 vždy
    }

}
