/*
 * Holds OrderSyncDays, the only setting this plugin stores, which installation sets to 10.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.S5SynchroOrder
{
    public class SynchroOrderJobSettings : ISettings
    {
        public int OrderSyncDays { get; set; }
    }
}
