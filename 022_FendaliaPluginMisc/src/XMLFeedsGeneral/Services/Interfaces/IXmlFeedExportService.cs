/*
 * Renders a given XMLFeed entity into its XML text asynchronously.
 */
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;

public interface IXmlFeedExportService
{
    Task<string> GenerateFeedAsync(XMLFeed feed);
}
