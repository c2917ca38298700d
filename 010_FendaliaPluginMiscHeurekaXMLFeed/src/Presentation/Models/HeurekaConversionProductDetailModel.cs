/*
 * Model for the product-detail conversion widget, holding only an enabled flag.
 */
namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;

public class HeurekaConversionProductDetailModel
{
    public bool Enabled { get; set; }
}
