/*
 * Order data for Heureka conversion tracking. Products starts as an empty list, so it is never
 * null unless set to null.
 */
namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;

public class HeurekaConversionOrderModel
{
    public string ApiKey { get; set; }
    public string OrderNumber { get; set; }
    public string CurrencyCode { get; set; }
    public decimal OrderTotal { get; set; }
    public IList<HeurekaConversionOrderItemModel> Products { get; set; } = new List<HeurekaConversionOrderItemModel>();
}
