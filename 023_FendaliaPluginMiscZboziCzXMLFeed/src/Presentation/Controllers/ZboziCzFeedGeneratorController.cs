/*
 * Public entry point for the feed: anonymous GET requests under zbozicz/ or xml/ pass the
 * remaining path to the feed generator service, and its action result is returned as is.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Controllers;

[AllowAnonymous]
[Route("zbozicz")]
[Route("xml")]
public class ZboziCzFeedGeneratorController : BasePluginController
{
    private readonly IZboziCzFeedGeneratorService _service;

    public ZboziCzFeedGeneratorController(IZboziCzFeedGeneratorService service)
    {
        _service = service;
    }

    [HttpGet("{*path}")]
    [AllowAnonymous]
    public async Task<IActionResult> Feed(string path)
    {
        return await _service.GenerateFeedAsync(path);
    }
}
