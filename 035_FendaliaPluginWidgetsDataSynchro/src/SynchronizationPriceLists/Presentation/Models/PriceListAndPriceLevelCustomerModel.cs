/*
 * Groups two search models for one customer, one for price list mappings and one for price level
 * mappings, so a single page can query both.
 */
using Nop.Web.Framework.Models;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceListConsumer;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

public record PriceListAndPriceLevelCustomerModel : BaseNopModel
{
    public PriceListCustomerMappingSearchModel PriceListCustomerMappingSearchModel { get; set; }

    public PriceLevelCustomerMappingSearchModel PriceLevelCustomerMappingSearchModel { get; set; }

    public int CustomerId { get; set; }

    /// <summary>
    /// Both search models are created up front so views can read them without null checks, while
    /// CustomerId stays 0 until it is set.
    /// </summary>
    public PriceListAndPriceLevelCustomerModel()
    {
        PriceListCustomerMappingSearchModel = new PriceListCustomerMappingSearchModel();
        PriceLevelCustomerMappingSearchModel = new PriceLevelCustomerMappingSearchModel();
    }
}
