/*
 * Upload limits with fixed defaults; the upload endpoint builds a new instance per request, so
 * these values are the ones it checks.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Controllers
{
    public class UploadOptions
    {
        public long MaxFileBytes { get; set; } = 50_000_000;       // 50 MB
        public long MaxRequestBytes { get; set; } = 200_000_000;    // 200 MB (sum)
        public int MaxFilesPerRequest { get; set; } = 50;
        public string[] AllowedOrigins { get; set; } = new string[0];
    }
}
