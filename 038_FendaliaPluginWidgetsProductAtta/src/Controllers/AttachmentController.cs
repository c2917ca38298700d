/*
 * Serves a stored product attachment as a file download. It looks up the attachment's metadata and
 * builds a download name that ends in the stored extension. It then picks a MIME type from that
 * name, fetches the bytes, and returns them with an attachment Content-Disposition header. A
 * missing record, or missing or empty bytes, yields 404.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using Nop.Web.Framework.Controllers;
using System;


namespace Fendalia.Plugin.Widgets.ProductAttachments.Controllers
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

            var fullFileName = attachment.FileName;
            // The extension is appended only when the name does not already end with it, ignoring
            // case. A dot is added only if the stored extension lacks one, so "manual" with "pdf"
            // or with ".pdf" both become "manual.pdf".
            if (!fullFileName.EndsWith(attachment.Extension, StringComparison.OrdinalIgnoreCase))
            {
                if (!attachment.Extension.StartsWith("."))
                {
                    fullFileName = $"{fullFileName}.{attachment.Extension}";
                }
                else
                {
                    fullFileName = $"{fullFileName}{attachment.Extension}";
                }
            }

            var provider = new FileExtensionContentTypeProvider();
            // Extensions the provider does not recognise fall back to the generic binary type, so
            // the response still carries a content type.
            if (!provider.TryGetContentType(fullFileName, out var contentType))
            {
                contentType = "application/octet-stream";
            }

            var data = await _productAttachmentService.GetProductAttachmentBinaryDataAsync(attachmentId);

            if (data == null || data.Length == 0)
                return NotFound();

            Response.Headers["Content-Disposition"] = $"attachment; filename=\"{fullFileName}\"";

            return File(data, contentType);
        }
    }
}
