/*
 * Exposes a public JSON endpoint that receives product names from the page and returns whatever
 * the marker service reports as purchased among them.
 */
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Implementations;
using Fendalia.Plugin.Misc.ElasticFulltextSearch.Services.Interfaces;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Security;
using Nop.Web.Controllers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.ElasticFulltextSearch.Presentation.Controllers
{
     [AutoValidateAntiforgeryToken]
     [Route("ElasticMarker")]
     public class ElasticMarkerController : BasePublicController
     {
          private readonly IElasticMarkerService _markerService;

          public ElasticMarkerController(IElasticMarkerService markerService)
          {
               _markerService = markerService;
          }

          /// <summary>
          /// This action opts out of the class-level antiforgery validation, so page scripts can
          /// post names without a token.
          /// </summary>
          [HttpPost("CheckPurchasedProducts")]
          [IgnoreAntiforgeryToken]
          public async Task<IActionResult> CheckPurchasedProducts([FromBody] List<string> productNames)
          {
               var result = await _markerService.CheckPurchasedProductsAsync(productNames);
               return Json(result);
          }
     }
}
