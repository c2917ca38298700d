using System.Linq;
using System.Threading.Tasks;
using Fendalia.Nop.Utils.SynchronizationHandlerRegistry;
using Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure;
using Fendalia.Plugin.Widgets.ProductAttachments.Models;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using Nop.Web.Models.Catalog;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Components;

public class ProductAttachmentPublicViewComponent : NopViewComponent
{
    private readonly IProductAttachmentService _productAttachmentService;

    /// <summary>
    /// Constructor for ProductAttachmentPublicViewComponent.
    /// </summary>
    /// <param name="productAttachmentService">Service for managing product attachments.</param>
    public ProductAttachmentPublicViewComponent(IProductAttachmentService productAttachmentService)
    {
        _productAttachmentService = productAttachmentService;
    }

    /// <summary>
    /// Invokes the ViewComponent asynchronously to display product attachments.
    /// </summary>
    /// <param name="widgetZone">The zone where the widget is placed.</param>
    /// <param name="additionalData">Additional data passed to the component, must be of type ProductDetailsModel.</param>
    /// <returns>An IViewComponentResult containing the view with the model or an empty model if no attachments found.</returns>
    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        // Without product details the same view renders with an empty list.
        if(additionalData is ProductDetailsModel model){

        var productId = model.Id;

        // All attachments of the product are loaded at once.
        var productAttachments = await _productAttachmentService.GetProductAttachmentsByProductIdAsync(productId);
        var attachmentModels = new AttachmentListModel
        {
            Attachments = productAttachments.Select(a => new AttachmentModel
            {
                Id = a.Id,
                FileName = a.FileName,
                Description = a.Description,
                BinaryData = a.BinaryData
            }).ToList()
        };
        // The view path starts from the plugin path with "~" put in front of it.
        return View("~" + ProductAttachmentDefaults.PluginPath + "Views/ProductAttachmentListPublic.cshtml", attachmentModels);
        }
        return View("~" + ProductAttachmentDefaults.PluginPath + "Views/ProductAttachmentListPublic.cshtml", new AttachmentListModel());
    }
}
