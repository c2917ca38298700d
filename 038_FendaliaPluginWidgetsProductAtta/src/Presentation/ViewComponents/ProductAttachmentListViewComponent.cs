/*
 * Renders the admin attachment list view from the plugin's folder, passing the widget's
 * additionalData through unchanged as its model; the widget zone is ignored.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Presentation.ViewComponents
{
    public class ProductAttachmentListViewComponent : NopViewComponent
    {
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            return View($"~{ProductAttachmentDefaults.PluginPath}Presentation/Views/Admin/ProductAttachmentList.cshtml", additionalData);
        }
    }
}
