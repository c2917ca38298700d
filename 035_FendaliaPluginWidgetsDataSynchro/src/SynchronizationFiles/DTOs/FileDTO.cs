/*
 * One file inside the JSON sync envelope, with its content inline as a byte array; every Guid and
 * enum field is nullable, so each may be absent.
 */
using System;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.DTOs
{
    public class FileDTO
    {
        public Guid? FileId { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public string Description { get; set; }
        public Guid? EntityID { get; set; }
        public EntityTypeEnum? EntityType { get; set; }
        public FileTypeEnum? FileType { get; set; }
        public byte[] ByteArray { get; set; }
    }
}
