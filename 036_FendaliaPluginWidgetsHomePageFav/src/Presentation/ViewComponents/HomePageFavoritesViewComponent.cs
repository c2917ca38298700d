/*
 * Renders the home page widget listing the products in the current customer's wishlist for the
 * current store. Nothing is rendered when the Enabled setting is off for that store. For each
 * wishlist item it loads the product and gathers its SEO name, first picture URL and bytes, and
 * the top-level category of its first category mapping. The result is a HomePageFavoritesModel per
 * product, collected in a HomePageFavoritesListModel. Items whose product cannot be loaded are
 * left out.
 */
using Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.Settings;
using Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Media;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Web.Framework.Components;
using System.Linq;
using System.Threading.Tasks;
using static Fendalia.Plugin.Widgets.HomePageFavorites.Infrastructure.HomePageFavoritesDefaults;

namespace Fendalia.Plugin.Widgets.HomePageFavorites.Presentation.ViewComponents;

/// <summary>
/// Represents the HomePageFavorites view component
/// </summary>
public class HomePageFavoritesViewComponent : NopViewComponent
{
    #region Fields

    private readonly IWorkContext _workContext;
    private readonly IStoreContext _storeContext;
    private readonly IShoppingCartService _shoppingCartService;
    private readonly IPictureService _pictureService;
    private readonly IProductService _productService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly ICategoryService _categoryService;
    private readonly ISettingService _settingService;

    #endregion

    #region Ctor

    public HomePageFavoritesViewComponent(IWorkContext workContext
        ,IStoreContext storeContext
        ,IShoppingCartService shoppingCartService
        ,IPictureService pictureService
        ,IProductService productService
        ,IUrlRecordService urlRecordService
        ,ICategoryService categoryService
        ,ISettingService settingService)
    {
        _workContext = workContext;
        _storeContext = storeContext;
        _shoppingCartService = shoppingCartService;
        _pictureService = pictureService;
        _productService = productService;
        _urlRecordService = urlRecordService;
        _categoryService = categoryService;
        _settingService = settingService;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Invokes the view component
    /// </summary>
    /// <returns>A task that represents the asynchronous operation; the result contains the view component result</returns>
    public async Task<IViewComponentResult> InvokeAsync()
    {
        // Settings are read for the current store.
        var favoritesSettings = await _settingService.LoadSettingAsync<HomePageFavoritesSettings>((await _storeContext.GetCurrentStoreAsync()).Id);

        // Returning empty content keeps the widget zone blank. The setting is loaded for the
        // current store's ID, so a store-specific value wins over the shared one.
        if (!favoritesSettings.Enabled)
            return Content(string.Empty);

        var currentStore = await _storeContext.GetCurrentStoreAsync();
        var storeID = currentStore.Id;

        var currentCustomer = await _workContext.GetCurrentCustomerAsync();
        // Reads the wishlist, not the shopping cart. Items are not merged, so two wishlist items
        // for the same product produce two entries.
        var cart = await _shoppingCartService.GetShoppingCartAsync(currentCustomer, global::Nop.Core.Domain.Orders.ShoppingCartType.Wishlist, storeID);

        var favoriteProducts = new HomePageFavoritesListModel();

        foreach (var ci in cart)
        {
            var model = new HomePageFavoritesModel();
            var product = await _productService.GetProductByIdAsync(ci.ProductId);

            // A wishlist item whose product lookup returns null is skipped without an entry or an
            // error.
            if (product != null)
            {
                var seName = await _urlRecordService.GetSeNameAsync(product);
                var pictures = await _pictureService.GetPicturesByProductIdAsync(product.Id);
                // Only the first picture in the returned order is used; a null or empty list
                // leaves firstPicture null.
                var firstPicture = pictures?.FirstOrDefault();
                byte[] binaryData = null;
                string picturePath;

                if (firstPicture != null)
                {
                    // Requests a URL for size 360, matching the size in the fallback file name
                    // below.
                    picturePath = await _pictureService.GetPictureUrlAsync(firstPicture.Id, 360);
                }
                else
                {
                    picturePath = "/images/thumbs/default-image_360.png";
                }

                var productCategories = await _categoryService.GetProductCategoriesByProductIdAsync(product.Id);

                var topLevelCategoryID = 0;
                // Fallback label paired with ID 0, kept when the product has no category mapping,
                // the category is missing or the breadcrumb is empty.
                var topLevelCategoryName = "Nezařazeno";

                if (productCategories.Any())
                {
                    // Only the first category mapping returned counts, so a product in several
                    // categories is shown under that one alone.
                    var firstCategory = productCategories.First();
                    var category = await _categoryService.GetCategoryByIdAsync(firstCategory.CategoryId);

                    if (category != null)
                    {
                        var breadcrumbs = await _categoryService.GetCategoryBreadCrumbAsync(category);
                        // The first breadcrumb entry is taken as the top-level category. For
                        // example, a chain Electronics > Phones > Smartphones yields Electronics.
                        var topLevelCategory = breadcrumbs.FirstOrDefault();

                        if (topLevelCategory != null)
                        {
                            topLevelCategoryID = topLevelCategory.Id;
                            topLevelCategoryName = topLevelCategory.Name;
                        }
                    }
                }

                if (firstPicture != null)
                {
                    // Loads the picture's stored bytes as well as its URL. If no binary record
                    // comes back, PictureBinary stays null.
                    var pictureBinary = await _pictureService.GetPictureBinaryByPictureIdAsync(firstPicture.Id);
                    binaryData = pictureBinary?.BinaryData;
                }

                model.PictureBinary = binaryData;
                model.Title = product.Name;
                model.Url = seName;
                model.Id = product.Id;
                model.Thumbnail = picturePath;
                // Receives 0 and the fallback label when no category resolved, so entries without
                // a category can be told apart by ID 0.
                model.CategoryID = topLevelCategoryID;
                model.CategoryName = topLevelCategoryName;

                favoriteProducts.Products.Add(model);
                binaryData = null; // Clear the binary data after adding to the model

            }
        }

        // The view is taken from "~/Plugins/<assembly
        // name>/Presentation/Views/Public/FavoriteProducts.cshtml", with the collected list as its
        // model.
        return View("~" + PluginPath + "/Presentation/Views/Public/FavoriteProducts.cshtml", favoriteProducts);

    }

    #endregion
}
