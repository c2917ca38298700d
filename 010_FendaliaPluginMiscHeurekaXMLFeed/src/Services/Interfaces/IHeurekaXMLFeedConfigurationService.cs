/*
 * Configuration operations used by the admin controller: building and saving the configuration
 * model, and preparing the date-range and shipping-method search models.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;
using Nop.Web.Areas.Admin.Models.Shipping;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Services.Interfaces;

public interface IHeurekaXMLFeedConfigurationService
{
    Task<ConfigurationModel> PrepareConfigurationModelAsync();
    Task SaveConfigurationAsync(ConfigurationModel model);
    Task<DatesRangesSearchModel> PrepareDatesRangesModelAsync();
    Task<ShippingMethodSearchModel> PrepareShippingMethodsModelAsync();
}
