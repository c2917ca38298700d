/*
 * Removes catalog products whose extender row has an external ID that no longer appears in an
 * incoming list of product DTOs, and returns a text report. DeleteProductsAsync gathers the
 * external IDs from the DTOs and selects every extender row whose ExternalID is outside that set.
 * For each selected row it loads the product, then deletes its pictures and picture links, its
 * category links, its URL records, the extender row and finally the product. A failure for one
 * product is appended to the report and the loop moves on; the report ends with a count and the
 * elapsed time.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Media;
using System.Diagnostics;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;

public sealed class ProductDeleteProcessor
{
    private readonly IRepository<ProductExtender> _ProductExtenderRepository;
    private readonly IProductService _productService;
    private readonly IPictureService _pictureService;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IUrlRecordHelper _urlHelper;

    private readonly StringBuilder _stringBuilder;

    public ProductDeleteProcessor(IProductService productService,
        IPictureService pictureService,
        IRepository<ProductExtender> productExtenderRepository
        , IRepository<ProductPicture> productPictureRepository
        , IUrlRecordHelper urlHelper
        , IRepository<ProductCategory> productCategoryRepository
        )
    {
        _ProductExtenderRepository = productExtenderRepository;
        _productService = productService;
        _pictureService = pictureService;
        _productPictureRepository = productPictureRepository;
        _productCategoryRepository = productCategoryRepository;
        _urlHelper = urlHelper;

        _stringBuilder = new StringBuilder();
    }

    public async Task<string> DeleteProductsAsync(IEnumerable<ProductDTO> productDTOs)
    {
        var sw = Stopwatch.StartNew();

        // Example: DTOs with IDs A, A and B give the set {A, B}, so an extender whose ExternalID
        // is C is selected below while A and B are kept; an empty DTO list gives an empty set,
        // which selects every extender row.
        HashSet<string> ms5IdsFromDto = productDTOs.Select(dto => dto.ExternalERPID).Distinct().ToHashSet();

        // Only the product ID and extender ID are projected, and the list is built in full before
        // the loop, so the deletes below never run while this query is still being read.
        List<(int ProductId, int ProductExtenderId)> productExtendersToDelete = await _ProductExtenderRepository.GetAll()
            .Where(pe => !ms5IdsFromDto.Contains(pe.ExternalID))
            .Select(pe => (ProductId: pe.NOPCProductID, ProductExtenderId: pe.Id))
            .ToListAsync();

        foreach (var productExtender in productExtendersToDelete)
        {
            try
            {
                var product = await _productService.GetProductByIdAsync(productExtender.ProductId);

                // An extender that points at a missing product is reported and skipped, and its
                // extender row is left in place.
                if (product == null)
                {
                    _stringBuilder.AppendLine($"Product not found. Extender ID: {productExtender.ProductExtenderId}, Product ID: {productExtender.ProductId}");
                    continue;
                }

                var productPictures = await _productPictureRepository.Table.Where(pp => pp.ProductId == product.Id).ToListAsync();
                // Each linked picture is deleted through the picture service first, then its
                // product-picture link row is removed.
                foreach (var productPicture in productPictures)
                {
                    await _pictureService.DeletePictureAsync(await _pictureService.GetPictureByIdAsync(productPicture.PictureId));
                    await _productPictureRepository.DeleteAsync(productPicture);
                }

                var productCategories = await _productCategoryRepository.Table.Where(pc => pc.ProductId == product.Id).ToListAsync();
                foreach (var productCategory in productCategories)
                {
                    await _productCategoryRepository.DeleteAsync(productCategory);
                }

                // URL records are removed by entity name and product ID through the shared helper.
                await _urlHelper.DeleteUrlRecordsAsync("Product", product.Id);

                // Only the key was loaded above, so a new entity carrying just that Id is passed
                // to the delete.
                await _ProductExtenderRepository.DeleteAsync(new ProductExtender { Id = productExtender.ProductExtenderId });

                await _productService.DeleteProductAsync(product);
            }
            catch (Exception ex)
            {
                // Steps already finished for this product before the exception are not undone
                // here; only the message is recorded.
                _stringBuilder.AppendLine($"Error during product deletion. ProductExtender ID: {productExtender.ProductExtenderId}, Exception: {ex.Message}");
            }
        }

        sw.Stop();

        // The separator and summary come after any per-product messages, and the count is the
        // number of extender rows selected above.
        _stringBuilder.AppendLine("____________________________________________________");
        _stringBuilder.AppendLine($"Deleted {productExtendersToDelete.Count} products.");
        _stringBuilder.AppendLine($"Product deletion took {sw.Elapsed}.");

        return _stringBuilder.ToString();
    }
}
