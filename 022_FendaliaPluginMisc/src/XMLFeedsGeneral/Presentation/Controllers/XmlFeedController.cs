/*
 * Serves feed XML publicly at feed/{feedUrl}. It looks up an enabled XMLFeed whose FeedUrl matches
 * exactly and passes that record to the export service. The generated string is returned as UTF-8
 * text/xml. A blank URL, an unknown URL or a disabled feed gives 404.
 */
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Nop.Data;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Controllers;

/// <summary>
/// Anonymous access lets outside clients fetch feeds without an admin or customer login.
/// </summary>
[AllowAnonymous]
public class XmlFeedController : BasePluginController
{
    #region Fields

    private readonly IRepository<XMLFeed> _xmlFeedRepository;
    private readonly IXmlFeedExportService _exportService;

    #endregion

    #region Ctor

    public XmlFeedController(
        IRepository<XMLFeed> xmlFeedRepository,
        IXmlFeedExportService exportService)
    {
        _xmlFeedRepository = xmlFeedRepository;
        _exportService = exportService;
    }

    #endregion

    #region Methods

    [HttpGet("feed/{feedUrl}")]
    public async Task<IActionResult> Feed(string feedUrl)
    {
        if (string.IsNullOrWhiteSpace(feedUrl))
            return NotFound();

        // The record is only read, so change tracking is skipped. If several enabled feeds share a
        // URL, the first row returned is served.
        var feed = await _xmlFeedRepository.Table
            .AsNoTracking()
            .FirstOrDefaultAsync(f => f.IsEnabled && f.FeedUrl == feedUrl);

        if (feed == null)
            return NotFound();

        // The whole XML is built in memory as one string before the response is written.
        var xml = await _exportService.GenerateFeedAsync(feed);

        return Content(xml, "text/xml", System.Text.Encoding.UTF8);
    }

    #endregion
}
