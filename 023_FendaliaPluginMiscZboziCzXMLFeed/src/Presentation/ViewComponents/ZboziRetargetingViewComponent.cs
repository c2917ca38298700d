/*
 * Renders the Zbozi.cz retargeting view for the current store when retargeting is switched on in
 * the plugin settings, passing only the configured retargeting id.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using Nop.Core;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.ViewComponents
{
	public class ZboziRetargetingViewComponent : NopViewComponent
	{
		private readonly ISettingService _settingService;
		private readonly IStoreContext _storeContext;

		public ZboziRetargetingViewComponent(ISettingService settingService, IStoreContext storeContext)
		{
			_settingService = settingService;
			_storeContext = storeContext;
		}

		/// <summary>
		/// widgetZone and additionalData are not read, so the output is the same in any zone.
		/// </summary>
		public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
		{
			var store = await _storeContext.GetCurrentStoreAsync();
			var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(store.Id);

			// Both conditions must hold: a disabled flag, or an id of 0 or below such as an unset
			// 0, yields empty content and no view.
			if (!settings.EnableRetargeting || settings.RetargetingID <= 0)
				return Content("");

			var model = new ZboziCzRetargetingModel
			{
				RetargetingId = settings.RetargetingID
			};

			return View("~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Presentation/Views/ZboziCzRetargeting.cshtml", model);
		}
	}
}
