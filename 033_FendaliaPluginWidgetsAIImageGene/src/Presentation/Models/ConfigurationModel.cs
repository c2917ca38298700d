/*
 * Form model for the plugin's configuration page. It carries the same five values as
 * `AIImageGeneratorSettings`, plus the store scope being edited and two option lists for
 * dropdowns. Each editable field is paired with a `_OverrideForStore` flag, following
 * nopCommerce's per-store override naming. Display labels come from the locale resource keys in
 * the attributes.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.Models
{
    public partial record ConfigurationModel
    {
        /// <summary>
        /// Both option lists start empty rather than null, so a new model can be rendered or filled
        /// without null checks.
        /// </summary>
        public ConfigurationModel()
        {
            AvailableModels = new List<SelectListItem>();
            AvailableImageSizes = new List<SelectListItem>();
        }
        /// <summary>
        /// Store id whose settings the form shows. Under nopCommerce store scoping, 0 means all
        /// stores.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Plugins.Widgets.AIImageGenerator.Fields.ApiKey")]
        public string? ApiKey { get; set; }
        public bool ApiKey_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Widgets.AIImageGenerator.Fields.PromptTemplate")]
        public string? PromptTemplate { get; set; }
        public bool PromptTemplate_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Widgets.AIImageGenerator.Fields.EnableAdminButton")]
        public bool EnableAdminButton { get; set; }
        public bool EnableAdminButton_OverrideForStore { get; set; }

        [NopResourceDisplayName("Plugins.Widgets.AIImageGenerator.Fields.OpenAIModel")]
        public string OpenAIModel { get; set; }
        public bool OpenAIModel_OverrideForStore { get; set; }
        
        [NopResourceDisplayName("Plugins.Widgets.AIImageGenerator.Fields.ImageSize")]
        public string ImageSize { get; set; }
        public bool ImageSize_OverrideForStore { get; set; }

        /// <summary>
        /// Options offered for `OpenAIModel` and `ImageSize`. They stay empty until something adds
        /// items.
        /// </summary>
        public IList<SelectListItem> AvailableModels { get; set; }
        public IList<SelectListItem> AvailableImageSizes { get; set; }
    }
    
}
