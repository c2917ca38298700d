/*
 * Backs a screen that shows existing price levels next to a blank level for adding a new one. Both
 * members are created up front, so a fresh instance never holds nulls.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.PriceList.Models
{
    /// <summary>
    /// Represents a List of Price Levels model
    /// </summary>
    public record ListOfPriceLevelsModel : BaseNopModel
    {
        #region Constructors

        /// <summary>
        /// Runs before any object initializer, so values set in an initializer replace these
        /// defaults.
        /// </summary>
        public ListOfPriceLevelsModel()
        {
            PriceLevels = new List<PriceLevelModel>();
            NewPriceLevelModel = new PriceLevelModel();
        }

        #endregion Constructors

        #region Properties

        public IList<PriceLevelModel> PriceLevels { get; set; }
        public PriceLevelModel NewPriceLevelModel { get; set; }

        #endregion Properties
    }
}
