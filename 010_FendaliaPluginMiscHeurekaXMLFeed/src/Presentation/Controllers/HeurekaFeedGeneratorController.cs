/*
 * Public feed endpoint. Anonymous GET requests under heureka/ pass the rest of their path to the
 * feed generator service, and its action result becomes the response.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Controllers;

[AllowAnonymous]
[Route("heureka")]
public class HeurekaFeedGeneratorController : BasePluginController
{
    private readonly IHeurekaFeedGeneratorService _feedService;

    public HeurekaFeedGeneratorController(IHeurekaFeedGeneratorService feedService)
    {
        _feedService = feedService;
    }

    /// <summary>
    /// The catch-all keeps slashes, so GET heureka/products/all passes "products/all".
    /// </summary>
    [HttpGet("{*path}")]
    [AllowAnonymous]
    public async Task<IActionResult> Feed(string path)
    {
        return await _feedService.GenerateFeedAsync(path);
    }
}
