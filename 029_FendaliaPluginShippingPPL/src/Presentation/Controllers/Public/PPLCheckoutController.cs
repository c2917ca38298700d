/*
 * Public storefront endpoints used during checkout to store the customer's PPL delivery choice and
 * to supply option types. Each action reads the current customer from the work context, hands it
 * to the checkout service and maps the service result or errors to HTTP responses. Every failure
 * is logged with a "PPL:" prefix in the message. There is no admin check; the only gate is that a
 * current customer exists.
 */
using System.Threading.Tasks;
using Fendalia.Plugin.Shipping.PPL.Presentation.Models;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Nop.Core;
using Nop.Services.Security;
using Nop.Web.Factories;
using Nop.Web.Framework.Controllers;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Shipping.PPL.Presentation.Controllers.Public;

public class PPLCheckoutController : BasePluginController
{
    private readonly IWorkContext _workContext;
    private readonly IPPLCheckoutService _checkoutService;
    private readonly ILogger _logger;
    private const string Prefix = "PPL";

    public PPLCheckoutController(
        IWorkContext workContext,
        IPPLCheckoutService checkoutService,
        ILogger logger)
    {
        _workContext = workContext;
        _checkoutService = checkoutService;
        _logger = logger;
    }

    /// <summary>
    /// Saves the chosen PPL pickup point to the customer.
    /// </summary>
    [HttpPost]
    [IgnoreAntiforgeryToken]
    public async Task<IActionResult> SavePickupPoint(PPLPickupPointModel model)
    {
        var customer = await _workContext.GetCurrentCustomerAsync();
        if (customer is null)
        {
            await _logger.ErrorAsync("PPL: Error during SavePickupPoint: customer is null (unauthorized).");
            return Unauthorized();
        }

        if (string.IsNullOrEmpty(model.Id) || string.IsNullOrEmpty(model.City))
        {
            await _logger.ErrorAsync("PPL: Error during SavePickupPoint: invalid model credentials.", customer: customer);
            return BadRequest("Invalid credentials.");
        }

        var result = await _checkoutService.SavePickupPointAsync(customer, model);
        if (!result.Success)
        {
            // A failure with no error text is logged with "no error" and answered with a generic
            // message.
            await _logger.ErrorAsync("PPL: Error during SavePickupPoint: service returned failure. " + (result.Error ?? "no error"), customer: customer);
            return BadRequest(result.Error ?? "Failed to save pickup point.");
        }
        return Json(new { success = true });
    }

    /// <summary>
    /// Saves the customer's delivery address as a PPL pickup point (address-as-pickup-point).
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> SaveShippingAddressAsPickupPoint()
    {
        // Declared before the try so the catch blocks can attach the customer to the log entry; it
        // is still null if fetching the customer itself threw.
        global::Nop.Core.Domain.Customers.Customer? customer = null;
        try
        {
            customer = await _workContext.GetCurrentCustomerAsync();
            if (customer is null)
            {
                await _logger.ErrorAsync("PPL: Error during SaveShippingAddressAsPickupPoint: customer is null (unauthorized).");
                return Unauthorized();
            }

            var result = await _checkoutService.SaveShippingAddressAsPickupPointAsync(customer);
            if (!result.Success)
            {
                await _logger.ErrorAsync("PPL: Error during SaveShippingAddressAsPickupPoint: service returned failure. " + (result.Error ?? "no error"), customer: customer);
                return BadRequest(result.Error ?? "Failed to save shipping address as pickup point.");
            }

            return Ok(new { success = true });
        }
        catch (global::Nop.Core.NopException ex)
        {
            await _logger.ErrorAsync("PPL: Error during SaveShippingAddressAsPickupPoint (NopException).", ex, customer);
            return BadRequest(ex.Message);
        }
        catch (System.Exception ex)
        {
            await _logger.ErrorAsync("PPL: Error during SaveShippingAddressAsPickupPoint.", ex, customer);
            return StatusCode(500);
        }
    }

    /// <summary>
    /// Returns the defined option types for the client to build the options submission.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetPplOptionTypes()
    {
        // Any failure is logged and turned into a 500 with no body; on success the service result
        // is serialized as it is.
        try
        {
            var types = await _checkoutService.GetPplOptionTypesAsync();
            return Json(types);
        }
        catch (System.Exception ex)
        {
            await _logger.ErrorAsync("PPL: Error during GetPplOptionTypes.", ex);
            return StatusCode(500);
        }
    }
}
