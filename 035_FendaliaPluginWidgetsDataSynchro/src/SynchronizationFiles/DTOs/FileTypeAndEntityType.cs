/*
 * Declares the entity kinds and file kinds used by file synchronization; JSON carries both enums
 * as member names rather than numbers.
 */
using System.Text.Json.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.DTOs
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum EntityTypeEnum
    {
        Product,
        Category
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum FileTypeEnum
    {
        Image,
        Attachment
    }
}
