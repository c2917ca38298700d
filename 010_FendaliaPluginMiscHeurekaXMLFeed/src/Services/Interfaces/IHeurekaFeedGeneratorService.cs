/*
 * Builds the feed response for the path captured after the route prefix.
 */
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;

public interface IHeurekaFeedGeneratorService
{
    Task<IActionResult> GenerateFeedAsync(string path);
}
