/*
 * Carries the plugin settings between the admin configuration page and the settings service. Each
 * setting has a value and a matching _OverrideForStore flag, and the two option lists feed the
 * provider and language drop-downs.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Models;

public record ConfigurationModel
{
    /// <summary>
    /// The store scope the page was prepared for. A value of 0 means the values are the all-stores
    /// defaults, and the override flags then have no effect.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Plugins.Widgets.AIDescriptionGenerator.Fields.Provider")]
    public string Provider { get; set; }
    public bool Provider_OverrideForStore { get; set; }
    /// <summary>
    /// Starts as an empty list so the view can enumerate it even before the options are filled in.
    /// </summary>
    public IList<SelectListItem> AvailableProviders { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Widgets.AIDescriptionGenerator.Fields.ApiKey")]
    public string ApiKey { get; set; }
    public bool ApiKey_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widgets.AIDescriptionGenerator.Fields.DefaultLanguage")]
    public string DefaultLanguage { get; set; }
    public bool DefaultLanguage_OverrideForStore { get; set; }
    public IList<SelectListItem> AvailableLanguages { get; set; } = new List<SelectListItem>();

    [NopResourceDisplayName("Plugins.Widgets.AIDescriptionGenerator.Fields.PromptTemplate")]
    public string PromptTemplate { get; set; }
    public bool PromptTemplate_OverrideForStore { get; set; }

    [NopResourceDisplayName("Plugins.Widgets.AIDescriptionGenerator.Fields.EnableAdminButton")]
    public bool EnableAdminButton { get; set; }
    public bool EnableAdminButton_OverrideForStore { get; set; }
}
