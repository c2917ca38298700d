/*
 * A single shape serves as a list row, the Create form and the Edit form. It mirrors the stored
 * fields of XMLFeed and adds option lists and display text.
 */
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Presentation.Models;

/// <summary>
/// Represents a single feed item in the list
/// </summary>
public class XmlFeedListItemModel
{
    public int Id { get; set; }

    /// <summary>
    /// Every string property starts as an empty string rather than null. List properties start
    /// empty, so the views can bind without null checks.
    /// </summary>
    public string FeedUrl { get; set; } = string.Empty;
    
    public string XsltTransformation { get; set; } = string.Empty;
    
    public bool IsEnabled { get; set; }

    public int LanguageId { get; set; }

    public int CurrencyId { get; set; }

    /// <summary>
    /// These option lists are filled by the admin service and rebuilt by the controller after a
    /// failed validation.
    /// </summary>
    public IList<SelectListItem> AvailableLanguages { get; set; } = new List<SelectListItem>();
    
    public IList<SelectListItem> AvailableCurrencies { get; set; } = new List<SelectListItem>();

    public string FullFeedUrl { get; set; } = string.Empty;

    /// <summary>
    /// SelectedStoreIds holds the stores picked in the form, while AvailableStores and StoreNames
    /// are only for display.
    /// </summary>
    public IList<int> SelectedStoreIds { get; set; } = new List<int>();

    public IList<SelectListItem> AvailableStores { get; set; } = new List<SelectListItem>();

    public string StoreNames { get; set; } = string.Empty;
}
