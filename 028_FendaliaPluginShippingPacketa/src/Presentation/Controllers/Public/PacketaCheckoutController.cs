/*
 * Public checkout endpoints for Packeta: saving the pickup point a customer chose, using the
 * shipping address as the pickup point, and listing Packeta option types as JSON. Each endpoint
 * delegates to the checkout service inside a try block. The two save endpoints map a NopException
 * to 400 with its message, and any other exception is logged and becomes a bare 500. Both save
 * endpoints first require a current customer and answer 401 when there is none.
 */
using Fendalia.Plugin.Shipping.Packeta.Presentation.Models;
using Fendalia.Plugin.Shipping.Packeta.Services.Interfaces;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Customers;
using Nop.Services.Logging;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Controllers.Public;

public class PacketaCheckoutController : BasePluginController
{
    /// <summary>
    /// Tag that starts every log message written by this controller.
    /// </summary>
    private const string Prefix = "Packeta";

    private readonly IPacketaCheckoutService _packetaCheckoutService;
    private readonly ILogger _logger;
    private readonly global::Nop.Core.IWorkContext _workContext;

    public PacketaCheckoutController(
        IPacketaCheckoutService packetaCheckoutService,
        ILogger logger,
        global::Nop.Core.IWorkContext workContext)
    {
        _packetaCheckoutService = packetaCheckoutService;
        _logger = logger;
        _workContext = workContext;
    }

    [HttpPost]
    [IgnoreAntiforgeryToken]
    public async Task<IActionResult> SavePickupPoint(PacketaPickupPointModel model)
    {
        try
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (customer == null)
            {
                await _logger.ErrorAsync($"{Prefix}: Error during SavePickupPoint: customer is null (unauthorized).");
                return Unauthorized();
            }

            // The bound model is passed on as is; no validation of it happens here.
            await _packetaCheckoutService.SavePickupPointAsync(model);
            return Json(new { success = true });
        }
        catch (global::Nop.Core.NopException ex)
        {
            await _logger.ErrorAsync($"{Prefix}: Error during SavePickupPoint (NopException).", ex);
            // Only a NopException's message reaches the client; any other failure returns nothing
            // beyond the status code.
            return BadRequest(ex.Message);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{Prefix}: Error during SavePickupPoint.", ex);
            return StatusCode(500);
        }
    }

    [HttpGet]
    public async Task<IActionResult> SaveShippingAddressAsPickupPoint()
    {
        try
        {
            var customer = await _workContext.GetCurrentCustomerAsync();
            if (customer == null)
            {
                await _logger.ErrorAsync($"{Prefix}: Error during SaveShippingAddressAsPickupPoint: customer is null (unauthorized).");
                return Unauthorized();
            }

            await _packetaCheckoutService.SaveShippingAddressAsPickupPointAsync();
            return Ok(new { success = true });
        }
        catch (global::Nop.Core.NopException ex)
        {
            await _logger.ErrorAsync($"{Prefix}: Error during SaveShippingAddressAsPickupPoint (NopException).", ex);
            return BadRequest(ex.Message);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{Prefix}: Error during SaveShippingAddressAsPickupPoint.", ex);
            return StatusCode(500);
        }
    }

    [HttpGet]
    public async Task<IActionResult> GetPacketaOptionTypes()
    {
        try
        {
            var dict = await _packetaCheckoutService.GetPacketaOptionTypesAsync();
            // The returned dictionary is serialized as a JSON object.
            return Json(dict);
        }
        catch (Exception ex)
        {
            await _logger.ErrorAsync($"{Prefix}: Error during GetPacketaOptionTypes.", ex);
            return StatusCode(500);
        }
    }
}
