/*
 * Serves feed XML to anonymous GET requests under feed/. The routing service first checks the
 * captured path, then the feed service builds the document, which is returned as UTF-8 text/xml.
 */
using System.Text;
using Fendalia.Plugin.Misc.XMLFeeds.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.XMLFeeds.Controllers;

[AllowAnonymous]
public class GeneralFeedController : BasePluginController
{
    private readonly IGeneralFeedService _feedService;
    private readonly IGeneralFeedRoutingService _routingService;

    public GeneralFeedController(IGeneralFeedService feedService, IGeneralFeedRoutingService routingService)
    {
        _feedService = feedService;
        _routingService = routingService;
    }

    [HttpGet("feed/{*path}")]
    public async Task<IActionResult> Feed(string path)
    {
        var request = await _routingService.ResolveFeedRequestAsync(path);
        if (!request.IsValid)
            return NotFound();

        var xml = await _feedService.GenerateFeedXmlAsync();
        // A null or empty document gets the same 404 as an invalid path.
        if (string.IsNullOrEmpty(xml))
            return NotFound();

        return Content(xml, "text/xml", Encoding.UTF8);
    }
}
