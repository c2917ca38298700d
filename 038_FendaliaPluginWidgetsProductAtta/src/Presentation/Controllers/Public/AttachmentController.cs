/*
 * Public download endpoint: looks up an attachment by id, rebuilds a file name that carries its
 * extension, picks a MIME type from that name and sends the stored bytes as a download. A missing
 * record and empty or null content both yield 404.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Net.Http.Headers;
using System.IO;
using System.Threading.Tasks;
using System;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Controllers.Public
{
    public class AttachmentController : Controller
    {
        private readonly IProductAttachmentService _productAttachmentService;

        public AttachmentController(IProductAttachmentService productAttachmentService)
        {
            _productAttachmentService = productAttachmentService;
        }
        [HttpGet]
        public async Task<IActionResult> Download(int attachmentId)
        {
            var attachment = await _productAttachmentService.GetProductAttachmentByIdAsync(attachmentId);
            if (attachment == null)
            {
                return NotFound();
            }
            string fullFileName = attachment.FileName;
            // Example: FileName "manual" with Extension ".pdf" or "pdf" becomes "manual.pdf",
            // while "manual.pdf" already ends with ".pdf" and is left unchanged.
            if (!fullFileName.EndsWith(attachment.Extension, StringComparison.OrdinalIgnoreCase))
            {
                if (!attachment.Extension.StartsWith(".")) {
                    fullFileName += "." + attachment.Extension;
                }
                else
                {
                    fullFileName += attachment.Extension;
                }
            }
            // The content type comes from the rebuilt name's extension, falling back to
            // application/octet-stream when the provider has no mapping.
            var provider = new FileExtensionContentTypeProvider();
            if (!provider.TryGetContentType(fullFileName, out var contentType))
            {
                contentType = "application/octet-stream";
            }
            var byteArray = await _productAttachmentService.GetProductAttachmentBinaryDataAsync(attachmentId);
            if (byteArray == null || byteArray.Length == 0)
            {
                return NotFound();
            }
            // A Content-Disposition of attachment makes browsers save the file rather than display
            // it; SetHttpFileName also writes an encoded filename* so non-ASCII names survive.
            var contentDisposition = new ContentDispositionHeaderValue("attachment");
            contentDisposition.SetHttpFileName(fullFileName);
            Response.Headers["Content-Disposition"] = contentDisposition.ToString();
            return File(byteArray, contentType);
        }
    }
}
