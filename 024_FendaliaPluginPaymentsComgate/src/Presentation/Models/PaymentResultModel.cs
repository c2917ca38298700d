/*
 * Carries the form fields Comgate posts to the Handler endpoint, bound with [FromForm].
 * HandlerController reads refId, secret and status from it.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Payments.Comgate.Presentation.Models;

public record PaymentResultModel : BaseNopModel
{
     public string? merchant { get; set; }

    public bool test { get; set; }

    public int price { get; set; }

    public string? curr { get; set; }

    public string? label { get; set; }

    public string? refId { get; set; }

    public string? method { get; set; }

    public string? email { get; set; }

    public string? phone { get; set; }

    public string? transId { get; set; }

    public string? secret { get; set; }

    public string? status { get; set; }
}
