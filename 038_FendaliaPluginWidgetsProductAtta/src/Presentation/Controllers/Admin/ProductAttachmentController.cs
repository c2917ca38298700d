/*
 * Admin JSON endpoints for a product's attachments: listing, uploading, editing and deleting, each
 * handing storage to IProductAttachmentService. Every write action first checks the product
 * create/edit/delete permission and answers a denial with a failure JSON rather than an HTTP error
 * status. Exceptions from the service are logged through ILogger and turned into a failure JSON,
 * so callers get a body with a status flag instead of an error page. Edit and delete answer with
 * Result/ErrorMessage keys while upload answers with success/message, so client code must read the
 * matching shape.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Controllers.Admin
{
    /// <summary>
    /// The class-level antiforgery filter validates unsafe HTTP methods, and the action-level
    /// ValidateAntiForgeryToken attributes repeat that check explicitly.
    /// </summary>
    [AutoValidateAntiforgeryToken]
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    public class ProductAttachmentController : BasePluginController
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreContext _storeContext;

        private readonly IProductAttachmentService _productAttachmentService;
        private readonly ILogger _logger;

        #endregion

        #region Ctor

        public ProductAttachmentController(ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IStoreContext storeContext,
            IProductAttachmentService productAttachmentService,
            ILogger logger)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _storeContext = storeContext;

            _productAttachmentService = productAttachmentService;
            _logger = logger;
        }

        #endregion


        #region Methods

        /// <summary>
        /// Serializes whatever the service returns for the given search model; paging and product
        /// filtering are applied inside GetAllProductAttachmentsByProductIdAsync.
        /// </summary>
        [HttpPost]
        public virtual async Task<IActionResult> ProductAttachmentList(ProductPictureSearchModel searchModel)
        {
            var pictures = await _productAttachmentService.GetAllProductAttachmentsByProductIdAsync(searchModel);
            return Json(pictures);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> EditAttachment(int id, string fileName, string description, int displayOrder)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE))
                return Json(new { Result = false, ErrorMessage = "Access denied." });

            try
            {
                // Blank or whitespace-only names are rejected before any lookup, so nothing is
                // loaded or written.
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return Json(new { Result = false, ErrorMessage = "File name cannot be empty." });
                }
                var productAttachment = await _productAttachmentService.GetProductAttachmentByIdAsync(id);
                // The stored bytes are read back and passed in unchanged because the update call
                // takes the full record, content included; only name, description and order
                // change, and the stored extension is kept.
                var binaryData = await _productAttachmentService.GetProductAttachmentBinaryDataAsync(id);
                productAttachment.FileName = fileName;
                productAttachment.Description = description;
                productAttachment.DisplayOrder = displayOrder;
               await _productAttachmentService.UpdateProductAttachmentAsync(productAttachment.Id, binaryData, productAttachment.FileName, productAttachment.Extension, productAttachment.DisplayOrder, productAttachment.Description);
                return Json(new { Result = true });
            }
            catch (Exception ex)
            {
                // The exception message itself is returned to the caller, while the full exception
                // goes to the log together with the attachment id.
                await _logger.ErrorAsync($"Chyba při editaci přílohy s ID {id}.", ex);
                return Json(new { Result = false, ErrorMessage = ex.Message });
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual async Task<IActionResult> ProductAttachmentAdd(int productId, IFormCollection form)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE))
                return Json(new { success = false, message = "Access denied." });

            // Every file in the form is processed, whatever form field it was posted under.
            var files = form.Files.ToList();

            if (!files.Any())
            {
                return Json(new { success = false, message = "No files were uploaded." });
            }

            try
            {
                var allowedExtensions = new[]
                {
                    ".pdf",".doc",".docx",".xls",".xlsx",".ppt",".pptx",".txt",".rtf",".odt",".ods",".odp", ".png"
                };

                foreach (var file in files)
                {
                    // Zero-length files are skipped rather than rejected, so an upload made only
                    // of empty files still reports success.
                    if (file.Length == 0) continue;

                    // Example: "Report.PDF" yields ".PDF", which is lowered to ".pdf" and passes;
                    // a name with no extension yields an empty string and is refused.
                    var extension = System.IO.Path.GetExtension(file.FileName).ToLowerInvariant();
                    if (!allowedExtensions.Contains(extension))
                    {
                        // Returning here ends the loop, so files earlier in the same upload have
                        // already been saved while this one and any later ones are not.
                        return Json(new { success = false, message = $"File type {extension} is not allowed." });
                    }

                    byte[] binaryData;
                    // The whole file is buffered in memory to produce the byte array the service
                    // stores.
                    using (var memoryStream = new MemoryStream())
                    {
                        await file.CopyToAsync(memoryStream);
                        binaryData = memoryStream.ToArray();
                    }

                    // The next display order is requested separately for each file, after the
                    // previous file in the loop has been saved.
                    var nextOrderValue = await _productAttachmentService.GetNewNextDisplayOrder(productId);
                    // The stored name drops the extension ("Report.PDF" becomes "Report") while
                    // the lowered extension is saved separately, and the description starts empty.
                    await _productAttachmentService.SaveProductAttachmentAsync(productId, null, System.IO.Path.GetFileNameWithoutExtension(file.FileName), binaryData, extension, nextOrderValue, string.Empty, null);
                }

                return Json(new { success = true, message = "Files uploaded successfully." });
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Chyba při nahrávání přílohy pro produkt s ID {productId}.", ex);
                // The localized picture-upload alert text is reused as a prefix in front of the
                // exception message.
                var message = await _localizationService.GetResourceAsync("Admin.Catalog.Products.Multimedia.Pictures.Alert.PictureAdd");
                return Json(new { success = false, message = message + " " + ex.Message });
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAttachment(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE))
                return Json(new { Result = false, ErrorMessage = "Access denied." });

            try
            {
                await _productAttachmentService.DeleteProductAttachmentAsync(id);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Chyba při mazání přílohy produktu s ID {id}.", ex);
                return Json(new { Result = false, ErrorMessage = "Nastala chyba při mazání přílohy." });
            }
            // Success is reported only when the delete call did not throw.
            return Json(new { Result = true, SuccessMessage = "Příloha byla úspěšně smazána." });
        }

        #endregion
    }
}
