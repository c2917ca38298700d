/*
 * Registers the storefront cancel and pending pages under the language route pattern from the base
 * class, mapping them to the Cancel and Pending controllers.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Fendalia.Plugin.Payments.Comgate.Infrastructure;

public class RouteProvider : BaseRouteProvider, IRouteProvider
{
    public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
    {
        var lang = GetLanguageRoutePattern();

        // The cancelPayment and paymentPending segments match the endings of the UrlCancelled and
        // UrlPending defaults saved at install.
        endpointRouteBuilder.MapControllerRoute("CancelPayment", $"{lang}/cancelPayment",
            new { controller = "Cancel", action = "CancelPayment" });

        endpointRouteBuilder.MapControllerRoute("getPendingView", $"{lang}/paymentPending",
            new { controller = "Pending", action = "getPendingView" });
    }

    public int Priority => 0;
}
