/*
 * JSON sync request body; Files starts empty when omitted.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.DTOs
{
    public sealed class EnvelopeFileDTO
    {
        public List<FileDTO> Files { get; set; } = new List<FileDTO>();
    }
}
