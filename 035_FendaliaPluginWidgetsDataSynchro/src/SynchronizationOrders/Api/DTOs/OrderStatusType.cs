/*
 * Lists order outcomes; Unknown comes first, so it is the enum's default value.
 */
using System.Text.Json.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Api.DTOs
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum OrderStatusType
    {
        Unknown,
        Success,
        Error
    }
}
