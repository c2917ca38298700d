/*
 * Plugin setting that names the session key holding the original customer id.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widgets.CustomerOZ
{
    public class CustomerOzSettings : ISettings
    {
        public string OzCustomerIdKey { get; set; }
    }
}
