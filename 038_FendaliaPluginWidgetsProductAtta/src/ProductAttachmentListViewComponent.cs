/*
 * Renders the admin product-page attachment list, handing the widget's additional data straight to
 * the view as its model.
 */
using Fendalia.Plugin.Widgets.ProductAttachments;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

public class ProductAttachmentListViewComponent : NopViewComponent
{
    public ProductAttachmentListViewComponent()
    {
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        var model = additionalData;
        // The leading "~" makes the view path app-relative.
        return View("~" + ProductAttachmentDefaults.PluginPath + "Views/ProductAttachmentList.cshtml", model);
    }
}
