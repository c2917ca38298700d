/*
 * Product detail widget component whose InvokeAsync accepts a widget zone and extra data and does
 * not use either.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.ViewComponents;

public class HeurekaConversionProductDetailViewComponent : NopViewComponent
{
	public Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
	{
		return null;
	}
}
