/*
 * Holds view data for price lists: a wrapper with the existing lists plus a blank entry for
 * creating one, and the per-list model with Id, Name, Code and IsDefault.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.PriceList.Models
{
    public record ListOfPriceListModel : BaseNopModel
    {
        public IList<PriceListModel> PriceLists { get; set; } = new List<PriceListModel>();
        public PriceListModel NewPriceListMode { get; set; } = new PriceListModel();
        public ListOfPriceListModel() { }
    }
    /// <summary>
    /// Represents a PriceList model
    /// </summary>
    public record PriceListModel : BaseNopModel 
    {
        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Matches the PriceList table's IsDefault bit column, which the database sets to 0 when an
        /// insert leaves it out.
        /// </summary>
        public bool IsDefault { get; set; }

        #endregion Properties
    }
}
