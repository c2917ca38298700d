/*
 * Describes one price list by id, name and code, together with its product prices and an empty
 * price entry for adding a new one.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.PriceList.Models
{
    /// <summary>
    /// Represents a PriceListDetail model
    /// </summary>
    public record PriceListDetailModel : BaseNopModel
    {
        #region Constructors

        /// <summary>
        /// Both members start non-null, so a list with no prices renders as empty instead of
        /// failing.
        /// </summary>
        public PriceListDetailModel()
        {
            PriceListPrices = new List<PriceListPriceModel>();
            NewPriceListPrice = new PriceListPriceModel();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Identifies the list these prices belong to and is 0 until it is assigned.
        /// </summary>
        public int PriceListId { get; set; }

        public string PriceListName { get; set; }
        public string PriceListCode { get; set; }
        public PriceListPriceModel NewPriceListPrice { get; set; }
        public List<PriceListPriceModel> PriceListPrices { get; set; }

        #endregion Properties
    }
}
