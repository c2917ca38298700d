using Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;
namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Services.Interfaces;

/// <summary>
/// Služba pro admin práci s XML feedy (grid, modely, mapování)
/// </summary>
public interface IXmlFeedsAdminService
{
    Task<XmlFeedListModel> PrepareFeedListModelAsync();
    Task<XmlFeedListItemModel> PrepareCreateModelAsync();
    Task<XmlFeedListItemModel> PrepareEditModelAsync(int feedId);
    /// <summary>
    /// Fills the language and currency choices on a model already built.
    /// </summary>
    Task PrepareLanguagesAndCurrenciesAsync(XmlFeedListItemModel model);
    Task CreateFeedAsync(XmlFeedListItemModel model);
    Task UpdateFeedAsync(XmlFeedListItemModel model);
}
