/*
 * Carries a customer id and the price level ids selected for that customer.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.PriceList.Models.PriceLevelCustomer
{
    public record CustomerPriceLevelSelectedPriceLevelModel : BaseNopModel
    {
        public int CustomerId { get; set; }
        public IList<int> SelectedPriceLevelIds { get; set; }

        /// <summary>
        /// The selection starts empty, so an unset list reads as no selections rather than null.
        /// </summary>
        public CustomerPriceLevelSelectedPriceLevelModel()
        {
            this.SelectedPriceLevelIds = new List<int>();
        }
    }
}
