/*
 * Runs after each action it wraps and, for a POST to the Checkout controller's shipping-method
 * actions that was not canceled and left no unhandled exception, clears the customer's stored
 * pickup point in one case: when the shipping option just saved is not a pickup-in-store option
 * from the same rate computation method as that point. Both values are read from the customer's
 * generic attributes for the current store. A marker in HttpContext.Items limits the check to one
 * run per request.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Shipping;
using Nop.Services.Common;
using System;
using System.Threading.Tasks;

namespace Fendalia.Nop.Shipping.Filters
{
    /// <summary>
    /// Generic pickup-point consistency filter for shipping plugins.
    ///
    /// Problem solved: native nopCommerce Checkout considers a pickup point
    /// selected by default when generic attribute
    /// SelectedPickupPointAttribute exists.
    /// If the last selected shipping option is not pickup-in-store,
    /// the stale pickup attribute must be cleared.
    ///
    /// Runs after action execution.
    /// </summary>
    public class ClearPickupAfterSelectShippingFilter : IAsyncActionFilter
    {
        private readonly IGenericAttributeService _ga;
        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;

        /// <summary>
        /// Key in HttpContext.Items that marks the request as handled, so later executions of this
        /// filter in the same request return at once.
        /// </summary>
        private const string OnceKey = "Fendalia.PickupConsistencyFilter.Ran";

        public ClearPickupAfterSelectShippingFilter(
            IGenericAttributeService ga,
            IWorkContext workContext,
            IStoreContext storeContext)
        {
            _ga = ga;
            _workContext = workContext;
            _storeContext = storeContext;
        }

        public async Task OnActionExecutionAsync(
            ActionExecutingContext ctx,
            ActionExecutionDelegate next)
        {
            // The action runs first, so the attribute reads below see any shipping option the
            // action has just saved.
            var executedContext = await next();

            if (ctx.HttpContext.Items.ContainsKey(OnceKey))
                return;

            // The marker is set before the outcome checks, so a canceled or failed first execution
            // still uses up the single run for the request.
            ctx.HttpContext.Items[OnceKey] = true;

            if (executedContext.Canceled)
                return;

            // Only unhandled exceptions stop the check; once a later filter has marked an
            // exception handled, the check goes ahead.
            if (executedContext.Exception != null && !executedContext.ExceptionHandled)
                return;

            if (!HttpMethods.IsPost(ctx.HttpContext.Request.Method))
                return;

            // Actions without a ControllerActionDescriptor have no controller or action name to
            // match, so they are skipped.
            var cad = ctx.ActionDescriptor as ControllerActionDescriptor;
            if (cad == null)
                return;

            var isCheckout =
                cad.ControllerName.Equals("Checkout", StringComparison.OrdinalIgnoreCase);

            // Either action name qualifies, compared case-insensitively, but only together with
            // the Checkout controller checked above.
            var isShippingAction =
                cad.ActionName.Equals(
                    "SelectShippingMethod",
                    StringComparison.OrdinalIgnoreCase)
                ||
                cad.ActionName.Equals(
                    "OpcSaveShippingMethod",
                    StringComparison.OrdinalIgnoreCase);

            if (!isCheckout || !isShippingAction)
                return;

            var customer = await _workContext.GetCurrentCustomerAsync();
            if (customer == null)
                return;

            var store = await _storeContext.GetCurrentStoreAsync();

            var selectedShippingOption =
                await _ga.GetAttributeAsync<ShippingOption>(
                    customer,
                    NopCustomerDefaults.SelectedShippingOptionAttribute,
                    store.Id);

            var selectedPickupPoint =
                await _ga.GetAttributeAsync<PickupPoint>(
                    customer,
                    NopCustomerDefaults.SelectedPickupPointAttribute,
                    store.Id);

            // With no stored pickup point there is nothing to clear.
            if (selectedPickupPoint == null)
                return;

            var selectedMethod =
                selectedShippingOption?.ShippingRateComputationMethodSystemName
                ?? string.Empty;

            var pickupMethod =
                selectedPickupPoint.ProviderSystemName
                ?? string.Empty;

            // Example: an option with IsPickupInStore true and method "Pickup.A", next to a pickup
            // point from provider "pickup.a", matches case-insensitively and the point is kept. A
            // missing option, IsPickupInStore false, or a blank method name all clear it.
            var sameProviderAsPickup =
                selectedShippingOption?.IsPickupInStore == true
                && !string.IsNullOrWhiteSpace(selectedMethod)
                && selectedMethod.Equals(
                    pickupMethod,
                    StringComparison.OrdinalIgnoreCase);

            if (!sameProviderAsPickup)
            {
                // Saving null under this key for the current store clears the pickup point, so
                // checkout no longer finds one already selected.
                await _ga.SaveAttributeAsync<PickupPoint>(
                    customer,
                    NopCustomerDefaults.SelectedPickupPointAttribute,
                    null,
                    store.Id);
            }
        }
    }
}
