/*
 * Names the two address kinds, which JSON carries as text names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Enums
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AddressType
    {
        Billing,
        Delivery
    }
}
