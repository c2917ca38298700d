/*
 * Renders the AI description button on a product admin page. It loads the plugin settings for the
 * active store scope, then gathers the product's name, first category, attribute values and tags,
 * and substitutes them into the configured prompt template. The finished prompt, the product id
 * and the chosen provider go into a PopupInputModel that the button's view receives. Product data
 * is read from the catalog services on each render.
 */
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Models;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Components;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.ViewComponents
{
    public class DescriptionGeneratorButtonViewComponent : NopViewComponent
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ICategoryService _categoryService;
        private readonly IProductService _productService;
        private readonly IProductAttributeFormatter _productAttributeFormatter;
        private readonly IProductTagService _productTagService;
        private readonly IProductAttributeService _productAttributeService;

        public DescriptionGeneratorButtonViewComponent(
            ISettingService settingService,
            IStoreContext storeContext,
            ICategoryService categoryService,
            IProductService productService,
            IProductAttributeFormatter productAttributeFormatter,
            IProductTagService productTagService,
            IProductAttributeService productAttributeService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
            _categoryService = categoryService;
            _productService = productService;
            _productAttributeFormatter = productAttributeFormatter;
            _productTagService = productTagService;
            _productAttributeService = productAttributeService;
        }

        /// <summary>
        /// additionalData is the admin ProductModel handed to the widget zone. Only its Id and Name
        /// are read; everything else comes from the catalog services.
        /// </summary>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, ProductModel additionalData)
        {
            // 1) Načtení nastavení widgetu z nopcommerce
            int storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // LoadSettingAsync with a store scope returns that store's values, falling back to the
            // all-stores values where no override is stored.
            var settings = await _settingService.LoadSettingAsync<AIDescriptionGeneratorSettings>(storeScope);

            // 2) Příprava data o produktu
            int productId = additionalData.Id;
            string productName = additionalData?.Name ?? string.Empty;

            // Passing showHidden false leaves out categories that are not visible in the public
            // store.
            var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(productId, showHidden: false);
            string categoryName = string.Empty;
            // Only the first mapping's category is used. With no mappings or an unknown category
            // id, {Category} is replaced by an empty string.
            if (productCategories != null && productCategories.Count > 0)
            {
                var category = await _categoryService.GetCategoryByIdAsync(productCategories[0].CategoryId);
                if (category != null)
                {
                    categoryName = category.Name;
                }
            }

            var attributeMappings = await _productAttributeService.GetProductAttributeMappingsByProductIdAsync(productId);
            var attributeList = new System.Collections.Generic.List<string>();

            foreach (var mapping in attributeMappings)
            {
                var attribute = await _productAttributeService.GetProductAttributeByIdAsync(mapping.ProductAttributeId);
                if (attribute != null)
                {
                    // Values are looked up by mapping id rather than by attribute id, because in
                    // nopCommerce the values belong to the product's mapping of the attribute.
                    var attributeValues = await _productAttributeService.GetProductAttributeValuesAsync(mapping.Id);
                    string values = string.Join(", ", attributeValues.Select(v => v.Name)); // hodnoty oddělené čárkou
                    attributeList.Add($"{attribute.Name}: {values}");
                }
            }

            // For example, Color with Red and Blue plus Size with M gives "Color: Red, Blue, Size:
            // M". The same separator is used inside and between attributes.
            string formattedAttributes = string.Join(", ", attributeList);

            var tags = (await _productTagService.GetAllProductTagsByProductIdAsync(productId));
            string tagNames = string.Join(", ", tags.Select(t => t.Name));

            // 3) Sestavení promptu pro AI
            string promptBase = settings.PromptTemplate ?? string.Empty;

            // Placeholders absent from the template are ignored, and each one that is present is
            // replaced at every occurrence. For example, "Write about {ProductName} in {Category}"
            // with Lamp and Lights becomes "Write about Lamp in Lights".
            string fullPrompt = promptBase
                .Replace("{ProductName}", productName)
                .Replace("{Category}", categoryName)
                .Replace("{Attributes}", formattedAttributes)
                .Replace("{Tags}", tagNames);

            // 5) Připravení model pro popup
            var provider = settings.Provider;  // použijeme AIDescriptionGeneratorSettings s vlastností "Provider"
            var popupModel = new PopupInputModel
            {
                Prompt = fullPrompt,
                ProductId = productId,
                Provider = provider
            };

            // The view is located by an absolute path under the plugin folder rather than by the
            // default view-component lookup.
            return View($"~{AIDescriptionGeneratorDefaults.PluginPath}Presentation/Views/DescriptionGeneratorButton.cshtml", popupModel);
        }
    }
}
