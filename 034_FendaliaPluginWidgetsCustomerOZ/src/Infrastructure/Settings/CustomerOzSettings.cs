/*
 * Stores the name of the session key that holds the representative's id.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Settings;

public class CustomerOzSettings : ISettings
{
    public string OzCustomerIdKey { get; set; }
}
