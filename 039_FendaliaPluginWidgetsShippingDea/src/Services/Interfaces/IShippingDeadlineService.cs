/*
 * Contract for finding the shipping cutoff time and building the banner model, optionally for a
 * given product.
 */
using Fendalia.Plugin.Widgets.ShippingDeadline.Presentation.Models;

namespace Fendalia.Plugin.Widgets.ShippingDeadline.Services.Interfaces;

public interface IShippingDeadlineService
{
    Task<TimeSpan> ResolveCutoffTimeAsync(int? productId = null);
    Task<DeadlineBannerModel> PrepareDeadlineBannerModelAsync(int? productId = null);
}
