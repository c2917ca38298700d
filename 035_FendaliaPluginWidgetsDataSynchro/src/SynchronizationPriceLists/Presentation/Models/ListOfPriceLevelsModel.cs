/*
 * Holds the price levels shown in a list, together with a blank PriceLevelModel that an add form
 * can fill in to create a new level.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Presentation.Models;

/// <inheritdoc />
public record ListOfPriceLevelsModel : BaseNopModel
{
    public IList<PriceLevelModel> PriceLevels { get; set; }

    public PriceLevelModel NewPriceLevelModel { get; set; }

    public ListOfPriceLevelsModel()
    {
        PriceLevels = new List<PriceLevelModel>();
        NewPriceLevelModel = new PriceLevelModel();
    }
}
