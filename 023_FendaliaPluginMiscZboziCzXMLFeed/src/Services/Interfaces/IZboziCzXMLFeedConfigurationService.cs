/*
 * Backs the admin configuration page: prepares the settings model and the nopCommerce date range
 * and shipping method search models, and saves a posted model.
 */
using Fendalia.Plugin.Misc.ZboziCzXMLFeed.Presentation.Models;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Services.Interfaces;

using global::Nop.Web.Areas.Admin.Models.Shipping;

public interface IZboziCzXMLFeedConfigurationService
{
    Task<ConfigurationModel> PrepareConfigurationModelAsync();
    Task SaveConfigurationAsync(ConfigurationModel model);
    Task<DatesRangesSearchModel> PrepareDatesRangesModelAsync();
    Task<ShippingMethodSearchModel> PrepareShippingMethodsModelAsync();
}
