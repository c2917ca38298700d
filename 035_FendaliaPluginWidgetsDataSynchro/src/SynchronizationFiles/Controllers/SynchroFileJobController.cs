/*
 * Receives files for synchronization through two POST endpoints, both behind BasicAuthFilter.
 * syncFiles checks a JSON envelope whose files carry their bytes inline, then passes it to
 * FileContainerHelper.ProcessFiles. upload-files reads a multipart form and checks the file count.
 * For each file it cleans the name and checks the size, then streams the file into an Uploads
 * folder while hashing it with SHA-256. An optional per-file X-SHA256 header that does not match
 * deletes that file and ends the request.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Filters;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Services.Implementations;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationFiles.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SynchroFileJobController : BasePluginController
    {
        private readonly ILogger _nopLogger;
        private readonly FileContainerHelper _fileContainerHelper;
        public SynchroFileJobController(ILogger nopLogger, FileContainerHelper fileContainerHelper)
        {
            _nopLogger = nopLogger;
            _fileContainerHelper = fileContainerHelper;
        }

        [HttpPost("syncFiles")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        public async Task<IActionResult> SyncFiles([FromBody] EnvelopeFileDTO envelope)
        {
            // A missing or empty Files list is answered with 400 before the model state is looked
            // at.
            if (envelope.Files == null || envelope.Files.Count == 0)
                return BadRequest(new { Success = false, Message = "File list cannot be empty." });

            if (!ModelState.IsValid)
                return BadRequest(new { Success = false, Message = "Invalid data format", Errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage) });

            // The files are processed in the background, in a scope of their own.
            await _fileContainerHelper.ProcessFiles(envelope);

            return Ok(new { Success = true, Message = "File(s) recieved." });
        }

        [HttpPost("sync/upload-files")]
        [ServiceFilter(typeof(BasicAuthFilter))]
        [RequestSizeLimit(long.MaxValue)]
        public async Task<IActionResult> UploadFiles()
        {
            // A fresh instance on each request, so the defaults apply: at most 50 files of at most
            // 50,000,000 bytes each.
            var _opts = new UploadOptions();
            var form = await Request.ReadFormAsync();

            // basic multipart guards
            if (form.Files.Count == 0)
            {
                return BadRequest("No files sent");
            }

            if (form.Files.Count > _opts.MaxFilesPerRequest)
            {
                return BadRequest($"Too many files. Max {_opts.MaxFilesPerRequest}");
            }

            // Checks run one file at a time inside the loop, so files before a rejected one are
            // already on disk.
            foreach (var file in form.Files)
            {
                // Never trust client-provided filename/path
                var safeFileName = Path.GetFileName(file.FileName);
                // GetFileName drops any directory part, so ../docs/a.pdf becomes a.pdf; a name
                // ending in a separator comes back empty.
                if (string.IsNullOrEmpty(safeFileName))
                {
                    await _nopLogger.WarningAsync($"Empty filename");
                    return BadRequest("Empty filename");
                }

                // Uses the length the form reports, before anything is written; exactly 50,000,000
                // bytes passes, one byte more is refused.
                if (file.Length > _opts.MaxFileBytes)
                {
                    await _nopLogger.WarningAsync($"File too large: {safeFileName} {file.Length}");
                    return BadRequest("File " + safeFileName + " too large");
                }

                var uploadsDir = Path.Combine(Directory.GetCurrentDirectory(), "Uploads");

                Directory.CreateDirectory(uploadsDir);

                // The GUID prefix keeps two uploads with the same name from overwriting each
                // other.
                var destPath = Path.Combine(uploadsDir, $"{Guid.NewGuid()}-{safeFileName}");

                // Stream + hash (optional but nice)
                using (var input = file.OpenReadStream())
                using (var output = System.IO.File.Create(destPath))
                using (var sha = System.Security.Cryptography.SHA256.Create())
                {
                    // Each 81,920-byte chunk feeds the hash and the output file in the same pass,
                    // so the upload is read once.
                    var buffer = new byte[81920];
                    long total = 0;
                    int read;
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        total += read;
                        sha.TransformBlock(buffer, 0, read, null, 0);
                        await output.WriteAsync(buffer, 0, read);
                    }
                    // The final block must be processed before sha.Hash can be read; the digest is
                    // Base64, so a claimed hash must be Base64, not hex.
                    sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                    var hash = Convert.ToBase64String(sha.Hash);

                    // verify client’s claimed hash if provided via custom header
                    file.Headers.TryGetValue("X-SHA256", out var claimedHash);
                    // A missing header skips the check; the comparison is ordinal, so a difference
                    // in letter case counts as a mismatch.
                    if (!string.IsNullOrEmpty(claimedHash) && !string.Equals(claimedHash, hash, StringComparison.Ordinal))
                    {
                        await _nopLogger.WarningAsync($"Hash mismatch for {safeFileName} (claimed {claimedHash} actual {hash})");
                        try
                        {
                            System.IO.File.Delete(destPath);
                        }
                        catch { }
                        return BadRequest("Hash mismatch for file " + safeFileName);
                    }

                    await _nopLogger.InformationAsync($"Saved {safeFileName} ({total} bytes) to {destPath}");
                }
            }

            return Ok(new { ok = true, files = form.Files.Count });
        }
    }
}
