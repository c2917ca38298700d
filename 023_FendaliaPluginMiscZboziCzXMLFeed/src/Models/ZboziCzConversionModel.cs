/*
 * Plain data holder that groups ZboziId, an order id, a decimal total and a payment status string.
 */
using System.ComponentModel.DataAnnotations;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Models;

public class ZboziCzConversionModel
{
    public int ZboziId { get; set; }
    public int OrderId { get; set; }
    public decimal Total { get; set; }
    public string PaymentStatus { get; set; }
}
