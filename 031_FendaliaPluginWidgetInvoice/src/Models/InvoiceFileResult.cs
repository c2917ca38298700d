/*
 * Carries an invoice file's bytes and download name; HasFile is true only for a non-null,
 * non-empty byte array.
 */
namespace Fendalia.Plugin.Widget.Invoice.Models
{
    public class InvoiceFileResult
    {
        public byte[] FileBytes { get; set; }
        public string FileName { get; set; }

        public bool HasFile
        {
            get { return FileBytes != null && FileBytes.Length > 0; }
        }
    }
}
