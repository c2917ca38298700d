using Fendalia.Plugin.Misc.HeurekaXMLFeed.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Components;

/// <summary>
/// Represents the view component for Herureka conversion setting.
/// </summary>
public class HeurekaConversionProductDetailViewComponent : NopViewComponent
{
    /// <summary>
    /// Returns a null task rather than a task holding a result, so awaiting it directly would fail.
    /// </summary>
    public Task<IViewComponentResult> InvokeAsync(string widgetZone, object? additionalData)
    {
        return null;
    }
}
