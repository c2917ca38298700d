/*
 * Serves the public feed. Any path under feed/ is checked by the routing service. Only a valid
 * request whose generated XML is non-empty gets a UTF-8 text/xml response, and every other case
 * returns 404.
 */
using Fendalia.Plugin.Misc.XMLFeeds.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Controllers;
using System.Text;

namespace Fendalia.Plugin.Misc.XMLFeeds.Presentation.Controllers
{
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

        /// <summary>
        /// The catch-all takes the rest of the URL. For example, feed/feeds/products gives path
        /// "feeds/products", which matches the FullFeedUrl shape built by the admin service.
        /// </summary>
        [HttpGet("feed/{*path}")]
        public async Task<IActionResult> Feed(string path)
        {
            var feedResult = await _routingService.ResolveFeedRequestAsync(path);
            if (!feedResult.IsValid)
                return NotFound();

            var xml = await _feedService.GenerateFeedXmlAsync();
            if (string.IsNullOrEmpty(xml))
                return NotFound();

            return Content(xml, "text/xml", Encoding.UTF8);
        }
    }
}
