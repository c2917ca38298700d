using System;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.GeneralExport.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.GeneralExport.Controllers
{
    // Set base route, allow anonymous access to the feed.
    [AllowAnonymous]
    [Route("GeneralExport")]
    public class GeneralFeedController : BasePluginController
    {
        #region Fields

        private readonly IGeneralFeedService _feedService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        #endregion

        #region Ctor

        public GeneralFeedController(
            IGeneralFeedService feedService,
            ISettingService settingService,
            IStoreContext storeContext)
        {
            _feedService = feedService;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        #endregion

        #region Methods

        // Use wildcard [HttpGet("{*path}")] to accept slashes and deeply nested custom paths,
        // e.g., /GeneralExport/api/v1/products.
        // The custom route is also registered dynamically via RouteProvider.
        [HttpGet("{*path}")]
        public async Task<IActionResult> Feed(string path)
        {
            // Settings are read for the store serving the request, so the feed can be on for one
            // store and off for another.
            var store = await _storeContext.GetCurrentStoreAsync();
            var pluginSettings = await _settingService.LoadSettingAsync<GeneralExportSettings>(store.Id);

            // A disabled feed answers 404, the same as an unknown address.
            if (pluginSettings == null || !pluginSettings.EnableFeed)
                return NotFound();

            // Dynamic address validation
            var currentAddress = (pluginSettings.FeedAddress ?? "Feed").TrimStart('/');

            // If path is empty, it means we are at the root (default "GeneralExport/")
            if (string.IsNullOrEmpty(path))
                path = "Feed";

            // If the user requested /GeneralExport/Feed, but the setting is "api/export" -> return 404
            if (!string.Equals(path, currentAddress, StringComparison.OrdinalIgnoreCase))
                return NotFound();

            // Builds the XML only after the store and address checks have passed.
            var xmlContent = await _feedService.GenerateFeedXmlAsync();

            // An empty result is answered with 404 rather than an empty document.
            if (string.IsNullOrEmpty(xmlContent))
                return NotFound();

            // Sent as text/xml in UTF-8.
            return Content(xmlContent, "text/xml", System.Text.Encoding.UTF8);
        }

        #endregion
    }
}
