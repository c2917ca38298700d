/*
 * Admin-area JSON endpoints for a product's attachments: listing, editing metadata, uploading
 * files and deleting, each handing storage to IProductAttachmentService. The class attributes
 * require an admin user and validate antiforgery tokens. The edit, add and delete actions also
 * check the product create/edit/delete permission and report denial as JSON with Success false
 * rather than an HTTP error. Exceptions caught inside their try blocks are logged with the full
 * exception and turned into JSON with Success false.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.DTOs;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure;
using Fendalia.Plugin.Widgets.ProductAttachments.Models;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace Fendalia.Plugin.Widgets.ProductAttachments.Controllers
{
    [AuthorizeAdmin]
    [Area(AreaNames.ADMIN)]
    [AutoValidateAntiforgeryToken]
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

        public ProductAttachmentController(ILocalizationService localizationService, INotificationService notificationService, IPermissionService permissionService, ISettingService settingService, IStoreContext storeContext, IProductAttachmentService productAttachmentService, ILogger logger)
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
        /// Returns the list of attachments of a product
        /// </summary>
        /// <param name="searchModel">Search model with the product ID and paging</param>
        /// <returns>Generated JSON</returns>
        [HttpPost]
        public virtual async Task<IActionResult> ProductAttachmentList(ProductPictureSearchModel searchModel)
        {
            // Passes the search model (product ID and paging) straight to the service and
            // serializes the list model it builds. Beyond the class attributes, this action has no
            // permission check of its own.
            var _model = await _productAttachmentService.GetAllProductAttachmentsByProductIdAsync(searchModel);

            return Json(_model);
        }


        [HttpPost]
        [ValidateAntiForgeryToken]
        /// <summary>
        /// Easy editing of a single product attachment
        /// </summary>
        /// <param name="id">Product attachment ID</param>
        /// <param name="fileName">File name</param>
        /// <param name="description">Description</param>
        /// <param name="displayOrder">Display order</param>
        /// <returns>Generated JSON</returns>
        public async Task<IActionResult> EditAttachment(int id, string fileName, string description, int displayOrder)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE))
                return Json(new { Success = false, Message = "Access denied." });

            try
            {
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return Json(new { Success = false, Message = "File name cannot be empty." });
                }

                ProductAttachmentEntity productAttachment = await _productAttachmentService.GetProductAttachmentByIdAsync(id);

                // The current bytes are read and passed back unchanged because the update call
                // takes content along with metadata. Only file name, description and display order
                // come from the request, and the stored extension is kept.
                var data = await _productAttachmentService.GetProductAttachmentBinaryDataAsync(id);

                productAttachment.FileName = fileName;
                productAttachment.Description = description;
                productAttachment.DisplayOrder = displayOrder;

                await _productAttachmentService.UpdateProductAttachmentAsync(productAttachment.Id,
                    data, productAttachment.FileName, productAttachment.Extension, productAttachment.DisplayOrder, productAttachment.Description);

                return Json(new { Success = true });
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Chyba při editaci přílohy s ID {id}.", ex);
                // The exception message itself is returned to the client, while the full exception
                // goes to the log.
                return Json(new { Success = false, Message = ex.Message });
            }
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual async Task<IActionResult> ProductAttachmentAdd(int productId, IFormCollection form)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE))
                return Json(new { Success = false, Message = "Access denied." });

            var files = form.Files.ToList();

            if (!files.Any())
            {
                return Json(new { Success = false, Message = "No files were uploaded." });
            }

            try
            {
                // Only these lowercase extensions are accepted. The uploaded name's extension is
                // lowercased first, so "Report.PDF" passes as ".pdf", while a name without an
                // extension yields an empty string and is rejected.
                var allowedExtensions = new[] { ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf", ".odt", ".ods", ".odp",".png" };

                foreach (var file in files)
                {
                    // Zero-length files are skipped without an error, so a form holding only empty
                    // files still reports success.
                    if (file.Length > 0)
                    {
                        var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
                        if (!allowedExtensions.Contains(extension))
                        {
                            // Rejecting a file returns at once, so files earlier in the form that
                            // were already saved remain saved.
                            return Json(new { Success = false, Message = $"File type {extension} is not allowed." });
                        }

                        byte[] binaryData;
                        using (var memoryStream = new MemoryStream())
                        {
                            await file.CopyToAsync(memoryStream);
                            binaryData = memoryStream.ToArray();
                        }

                        // The next display order is fetched again for each file, after the
                        // previous file in the loop has been saved.
                        int newOrder = await _productAttachmentService.GetNewNextDisplayOrder(productId);

                        // The stored name drops the extension, which is passed separately. No
                        // external ID is set and the description starts empty.
                        await _productAttachmentService.SaveProductAttachmentAsync(productId, null,
                            Path.GetFileNameWithoutExtension(file.FileName), binaryData, extension, newOrder, string.Empty);
                    }
                }

                return Json(new { Success = true, Message = "Files uploaded successfully." });
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Chyba při nahrávání přílohy pro produkt s ID {productId}.", ex);

                // The returned message puts the localized resource text before the exception
                // message.
                var msg = await _localizationService.GetResourceAsync("Admin.Catalog.Products.Multimedia.Pictures.Alert.PictureAdd");
                return Json(new { Success = false, Message = $"{msg} {ex.Message}" });
            }
        }

        /// <summary>
        /// Deletes a single product attachment
        /// </summary>
        /// <param name="id">Product attachment ID</param>
        /// <returns>Generated JSON</returns>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAttachment(int id)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE))
                return Json(new { Success = false, Message = "Access denied." });

            try
            {
                // Any exception from the service is logged and answered with a generic failure
                // message. Success is returned only after the delete call completes.
                await _productAttachmentService.DeleteProductAttachmentAsync(id);
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync($"Chyba při mazání přílohy produktu s ID {id}.", ex);
                return Json(new { Success = false, Message = "Nastala chyba při mazání přílohy." });
            }

            return Json(new { Success = true, Message = "Příloha byla úspěšně smazána." });
        }
        #endregion
    }
}
