/*
 * Builds the feed response for a requested URL path.
 */
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;

public interface IZboziCzFeedGeneratorService
{
    Task<IActionResult> GenerateFeedAsync(string path);

}
