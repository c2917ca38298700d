/*
 * Describes one price level row: an id, a required name, an optional code, a price and a number
 * used for ordering.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Primitives;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;
using FluentValidation;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models.PriceLevelCustomer;

public record PriceLevelCustomerMappingModel : BaseNopModel
{
    public int Id { get; set; }
    /// <summary>
    /// The null-forgiving initializer only silences the nullable warning; a new instance still
    /// holds null here until a name is assigned.
    /// </summary>
    public string Name { get; set; } = null!;
    public string? Code { get; set; }
    public decimal Price { get; set; }
    public int Order { get; set; }
}
