/*
 * Public product-page widget that lists a product's attachments. When the widget data is the
 * product details model, it loads that product's attachments and maps them into the list view
 * model; otherwise it renders the same view with an empty list.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure;
using Fendalia.Plugin.Widgets.ProductAttachments.Presentation.Models;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.ViewComponents
{
    public class ProductAttachmentPublicViewComponent : NopViewComponent
    {
        private readonly IProductAttachmentService _productAttachmentService;
        public ProductAttachmentPublicViewComponent(IProductAttachmentService productAttachmentService)
        {
            _productAttachmentService = productAttachmentService;
        }
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // Other widget zones or data types fall through to the empty model, so the view
            // receives a non-null list in both paths.
            if (additionalData is ProductDetailsModel productDetailsModel)
            {
                var productId = productDetailsModel.Id;
                var attachments = await _productAttachmentService.GetProductAttachmentsByProductIdAsync(productId);
                // ProductId is left at 0; only the attachment rows, bytes included, are copied
                // into the model.
                var model = new AttachmentListModel
                {
                    Attachments = attachments.Select(a => new AttachmentModel
                    {
                        Id = a.Id,
                        FileName = a.FileName,
                        Description = a.Description,
                        BinaryData = a.BinaryData
                    }).ToList()
                };
                return View($"~{ProductAttachmentDefaults.PluginPath}Presentation/Views/Public/ProductAttachmentListPublic.cshtml", model);
            }
            return View($"~{ProductAttachmentDefaults.PluginPath}Presentation/Views/Public/ProductAttachmentListPublic.cshtml", new AttachmentListModel());
        }
    }
}
