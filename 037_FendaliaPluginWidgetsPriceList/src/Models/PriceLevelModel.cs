/*
 * Carries one price level's Id, Name, Code and Price for views. The PriceLevel table allows a NULL
 * Price, but this Price cannot be null and defaults to 0.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models
{
    /// <summary>
    /// Represents a PriceLevel model
    /// </summary>
    public record PriceLevelModel : BaseNopModel
    {
        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public decimal Price { get; set; }

        #endregion Properties
    }
}
