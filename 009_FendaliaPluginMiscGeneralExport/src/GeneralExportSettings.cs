/*
 * Holds the feed's on/off switch and address, persisted through nopCommerce's settings service.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.GeneralExport
{
    public class GeneralExportSettings : ISettings
    {
        public bool EnableFeed { get; set; }
        public string FeedAddress { get; set; }
    }
}
