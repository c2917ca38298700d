/*
 * Checkout-completed widget that reports the finished order to Zbozi.cz and then renders the
 * conversion view. InvokeAsync looks up the order by the id in CheckoutCompletedModel, loads the
 * current store's plugin settings, has ZboziCzConversionSender post the order server-side, then
 * builds a ZboziCzConversionModel with the order id, total, payment status, establishment id and
 * sandbox flag.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Infrastructure.Settings;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Implementations;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using Nop.Core;
using Nop.Services.Orders;
using Nop.Web.Models.Checkout;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.ViewComponents
{
	public class ZboziCzConversionViewComponent : NopViewComponent
	{
		private readonly IOrderService _orderService;
		private readonly ZboziCzConversionSender _conversionSender;
		private readonly ISettingService _settingService;
		private readonly IStoreContext _storeContext;

		public ZboziCzConversionViewComponent(
			IOrderService orderService,
			ZboziCzConversionSender conversionSender,
			ISettingService settingService,
			IStoreContext storeContext)
		{
			_orderService = orderService;
			_conversionSender = conversionSender;
			_settingService = settingService;
			_storeContext = storeContext;
		}

		public async Task<IViewComponentResult> InvokeAsync(string widgetZone, CheckoutCompletedModel additionalData)
		{
			// A missing model or an order id of 0 renders an empty string, so nothing is sent.
			if (additionalData == null || additionalData.OrderId == 0)
                return await Task.FromResult(Content(""));

			var order = await _orderService.GetOrderByIdAsync(additionalData.OrderId);
			if (order == null)
				return await Task.FromResult(Content("Objednávka nenalezena"));

            var store = await _storeContext.GetCurrentStoreAsync();
            var settings = await _settingService.LoadSettingAsync<ZboziCzXMLFeedSettings>(store.Id);

			// Awaited before the view is built; the sender catches and logs its own errors, so a
			// failed post still renders the view. Nothing here prevents a second post if the
			// component is invoked again for the same order.
			await _conversionSender.SendAsync(order);

			var model = new ZboziCzConversionModel
			{
				OrderId = order.Id.ToString(),
				Total = order.OrderTotal,
				PaymentStatus = order.PaymentStatus.ToString(),
                ZboziId = settings.EstablishmentID,
                IsSandbox = settings.EnableTesting
			};

			return View("~/Plugins/Fendalia.Plugin.Misc.ZboziCzXMLFeed/Presentation/Views/ZboziCzConversion.cshtml", model);
		}
	}
}
