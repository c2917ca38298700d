/*
 * Provides the public checkout endpoints for DPD. They store the chosen pickup point, store the
 * current shipping address as the pickup point, and list the DPD option types. Each action hands
 * its work to the checkout service and maps the outcome to an HTTP result. A NopException becomes
 * a 400 carrying its message. Any other exception is logged and returns only a bare 500. Both save
 * actions need a current customer and return 401 without one, while the option-type listing does
 * not check.
 */
using Fendalia.Plugin.Shipping.DPD.Presentation.Models;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Shipping.DPD.Presentation.Controllers.Public;

public class DPDCheckoutController(IDPDCheckoutService dpdCheckoutService, ILogger logger, IWorkContext workContext)
	: BasePluginController
{
	private readonly IDPDCheckoutService _dpdCheckoutService = dpdCheckoutService;
	private readonly IWorkContext _workContext = workContext;
	private readonly ILogger _logger = logger;

	/// <summary>
	/// Every log entry from this controller starts with this tag, so its errors can be found in the
	/// shared log.
	/// </summary>
	private const string Prefix = "DPD";

	[HttpPost]
	[IgnoreAntiforgeryToken]
	public async Task<IActionResult> SavePickupPoint(DPDPickupPointModel? model)
	{
		// Binding errors return 400 with the ModelState errors as the body, before any customer
		// lookup or service call.
		if (!ModelState.IsValid)
		{
			await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SavePickupPoint)}: invalid model state.");

			return BadRequest(ModelState);
		}

		try
		{
			var customer = await _workContext.GetCurrentCustomerAsync();

			if (customer is null)
			{
				await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SavePickupPoint)}: customer is null (unauthorized).");

				return Unauthorized();
			}

			await _dpdCheckoutService.SavePickupPointAsync(model);

			return Json(new
			{
				success = true
			});
		}
		catch (NopException ex)
		{
			// A NopException from the service is treated as a client-facing error, and its message
			// is sent back as the 400 body.
			await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SavePickupPoint)} (NopException).", ex);

			return BadRequest(ex.Message);
		}
		catch (Exception ex)
		{
			await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SavePickupPoint)}.", ex);

			// Unexpected failures expose only the status code, and the details go only to the log.
			return StatusCode(StatusCodes.Status500InternalServerError);
		}
	}

	[HttpGet]
	public async Task<IActionResult> SaveShippingAddressAsPickupPoint()
	{
		try
		{
			var customer = await _workContext.GetCurrentCustomerAsync();

			if (customer is null)
			{
				await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SavePickupPoint)}: customer is null (unauthorized).");

				return Unauthorized();
			}

			await _dpdCheckoutService.SaveShippingAddressAsPickupPointAsync();

			return Ok(new
			{
				success = true
			});
		}
		catch (NopException ex)
		{
			await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SaveShippingAddressAsPickupPoint)} (NopException).", ex);

			return BadRequest(ex.Message);
		}
		catch (Exception ex)
		{
			await _logger.ErrorAsync($"{Prefix}: Error during {nameof(SaveShippingAddressAsPickupPoint)}.", ex);

			return StatusCode(StatusCodes.Status500InternalServerError);
		}
	}


	[HttpGet]
	public async Task<IActionResult> GetDpdOptionTypes()
	{
		// This action has no customer check and passes the service result straight through as
		// JSON.
		try
		{
			var response = await _dpdCheckoutService.GetDpdOptionTypesAsync();

			return Json(response);
		}
		catch (Exception ex)
		{
			await _logger.ErrorAsync($"{Prefix}: Error during {nameof(GetDpdOptionTypes)}.", ex);

			return StatusCode(StatusCodes.Status500InternalServerError);
		}
	}
}
