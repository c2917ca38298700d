/*
 * Admin-only configuration page for the plugin. The GET action builds the configuration model,
 * plus the date-range and shipping-method search models placed in ViewBag, and renders the
 * plugin's Configure view. The POST action saves a valid model through the configuration service,
 * shows a localized success notification and then renders the page again through the GET action.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Controllers;
[AuthorizeAdmin]
[Area(AreaNames.ADMIN)]
[AutoValidateAntiforgeryToken]
public class HeurekaXMLFeedController : BasePluginController
{
	private readonly IHeurekaXMLFeedConfigurationService _service;
	private readonly INotificationService _notificationService;
	private readonly ILocalizationService _localizationService;

	public HeurekaXMLFeedController(IHeurekaXMLFeedConfigurationService service, INotificationService notificationService, ILocalizationService localizationService)
	{
		_service = service;
		_notificationService = notificationService;
		_localizationService = localizationService;
	}

	public async Task<IActionResult> Configure()
	{
		var model = await _service.PrepareConfigurationModelAsync();
		// The date-range and shipping models travel in ViewBag because the view's main model is
		// the ConfigurationModel.
		ViewBag.DatesRangesModel = await _service.PrepareDatesRangesModelAsync();
		ViewBag.ShippingModels = await _service.PrepareShippingMethodsModelAsync();
		
		return View("~/Plugins/Fendalia.Plugin.Misc.HeurekaXMLFeed/Presentation/Views/Configure.cshtml", model);
	}


	[HttpPost]
	public async Task<IActionResult> Configure(ConfigurationModel model)
	{
		if (!ModelState.IsValid)
		{
			// An invalid post is not saved. The page is rebuilt by the GET action with a fresh
			// model from the service, while ModelState keeps the validation errors for the view.
			return await Configure();
		}
		await _service.SaveConfigurationAsync(model);
		_notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));
		// After saving, the page is rebuilt from the service, so it shows the configuration as it
		// was stored.
		return await Configure();
	}
}
