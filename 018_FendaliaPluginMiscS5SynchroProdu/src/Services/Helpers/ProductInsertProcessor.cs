using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Fendalia.Plugin.Misc.S5SynchroCore.Services;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Fendalia.Plugin.Misc.S5SynchroProduct.DTOs;
using Fendalia.Plugin.Misc.S5SynchroProduct.Repository;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Services;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Catalog;

using Nop.Services.Media;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Services.Seo;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Runtime.InteropServices.ObjectiveC;
using Nop.Core.Caching;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Services.Helpers;


/// <summary>
/// Creates new catalogue items from the accounting feed, together with their links, sales units and
/// slugs. Errors are gathered in an internal text log and an error counter instead of being thrown,
/// so a single bad item does not stop the run.
/// </summary>
public sealed class ProductInsertProcessor
    {
    private readonly IRepository<ProductExtender> _ProductExtenderRepository;
    private readonly IRepository<Nop.Core.Domain.Catalog.Product> _ProductRepository;
    private readonly ICreateApiRequest _CreateApiRequest;
    private readonly IPictureService _pictureService;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IRepository<ProductAttachmentEntity> _productAttachmentRepository;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly ProductUnitHelper _productUnitHelper;
    private readonly ProductAttachmentService _productAttachmentService;
    private readonly IUrlRecordService _urlRecordService;
    private StringBuilder _stringBuilder;
    private int _insertErrors;
    private long _totalImageProcessingTime = 0;
    private long _totalAttachmentProcessingTime = 0;
    private long _totalCategoryMappingTime = 0;
    public ProductInsertProcessor(
        IRepository<ProductExtender> productExtenderRepository,
        IRepository<Nop.Core.Domain.Catalog.Product> productRepository,
        ICreateApiRequest createApiRequest,
        IPictureService pictureService,
        IRepository<ProductPicture> productPictureRepository,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<Category> categoryRepository,
        IRepository<CategoryExtender> segmentExtenderRepository,
        IRepository<ProductAttachmentEntity> productAttachmentRepository,
        IUrlRecordService urlRecordService,
        ProductUnitHelper productUnitHelper,
        ProductAttachmentService productAttachmentService)
    {
        _ProductExtenderRepository = productExtenderRepository;
        _ProductRepository = productRepository;
        _CreateApiRequest = createApiRequest;
        _pictureService = pictureService;
        _productPictureRepository = productPictureRepository;
        _productCategoryRepository = productCategoryRepository;
        _categoryRepository = categoryRepository;
        _segmentExtenderRepository = segmentExtenderRepository;
        _productAttachmentRepository = productAttachmentRepository;
        _productUnitHelper = productUnitHelper;
        _productAttachmentService = productAttachmentService;
        _urlRecordService = urlRecordService;

        _stringBuilder = new StringBuilder();
    }

    /// <summary>
    /// This property is never assigned, so it always returns null. The injected repository is held
    /// in _ProductExtenderRepository.
    /// </summary>
    public IRepository<ProductExtender> ProductExtenderRepository { get; }

    /// <summary>
    /// Follow-up steps run only when the product row has a non-zero Id. The extender is written
    /// first, so later runs match this item by ERP ID and update it rather than insert it again.
    /// </summary>
    public async Task InsertProduct(ProductDTO productDTO)
    {
        var newNopcommerceProduct = await CreateNopCommerceProduct(productDTO);

        if (newNopcommerceProduct != null && newNopcommerceProduct.Id != 0)
        {
            int productID = newNopcommerceProduct.Id;
            await CreateProductExtender(productDTO, productID);

            // The elapsed time adds to a running total across every call on this instance. It
            // covers only items that have at least one category.
            if (productDTO.Categories.Any())
            {
                var stopwatch = Stopwatch.StartNew();
                foreach (var assignmentDTOcategory in productDTO.Categories)
                {
                    await MapProductToCategory(assignmentDTOcategory.CategoryId, productID);
                }
                stopwatch.Stop();
                _totalCategoryMappingTime += stopwatch.ElapsedMilliseconds;
            }

            // The error counter is passed by value, so any increments made inside the unit helper
            // are not reflected in _insertErrors.
            await SetProductUnitAttribute(productID, productDTO.Units);

            await CreateUrlRecord(newNopcommerceProduct);
        }
        else
        {
            // When creation throws, the catch block has already counted the error. A product that
            // comes back with Id 0 is counted here only, so each failed item adds exactly one.
            _insertErrors++;
            _stringBuilder.AppendLine($"Product insert failed. Product ERP ID: {productDTO.ExternalERPID}");
        }
    }

    /// <summary>
    /// Returns the product even when its Id is still 0 after the insert, and returns null only when
    /// an exception is thrown. Callers tell these outcomes apart by checking the Id.
    /// </summary>
    private async Task<Nop.Core.Domain.Catalog.Product> CreateNopCommerceProduct(ProductDTO productDTO)
    {
        try
        {
            // A non-positive price becomes 1, so 0 or -5 is stored as 1. Negative stock is clamped
            // to 0, and a null OldPrice is stored as 0.
            var nopCommerceProduct = new Nop.Core.Domain.Catalog.Product
            {
                Name = productDTO.Name,
                ManufacturerPartNumber = productDTO.PartNumber,
                ShortDescription = productDTO.Description,
                Price = productDTO.Price > 0 ? productDTO.Price : 1,
                OldPrice = productDTO.OldPrice ?? 0,
                StockQuantity = productDTO.StockQuantity > 0 ? productDTO.StockQuantity : 0, // Ensure non-negative stock
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                OrderMinimumQuantity = 1,
                OrderMaximumQuantity = 10000,
                VisibleIndividually = true,
                ShowOnHomepage = false,
                Published = true,
                ProductTemplateId = 1,
                ProductTypeId = (int)ProductType.SimpleProduct,
                ProductType = ProductType.SimpleProduct,
                IsShipEnabled = true,
            }; ;

            // Insert the product
            await _ProductRepository.InsertAsync(nopCommerceProduct);

            // Check if the product was saved and has a valid ID
            if (nopCommerceProduct.Id == 0)
            {
                // This branch only logs. The error is counted by the caller, which sees Id 0.
                _stringBuilder.AppendLine($"❌ Error creating new NopCommerce product. ProductDTO ERP Id: {productDTO.ExternalERPID}");
            }

            return nopCommerceProduct;
        }
        catch (Exception ex)
        {
            _insertErrors++;
            _stringBuilder.AppendLine($"❌ Error creating new NopCommerce product. ERP Id: {productDTO.ExternalERPID}. Exception: {ex.Message}; {ex.StackTrace}");
            return null;
        }
    }

    private async Task SetProductUnitAttribute(int productId, IEnumerable<UnitDTO> unitDTOs)
    {
        await _productUnitHelper.SetOrUpdateProductUnitsAsync(productId, unitDTOs, _stringBuilder, _insertErrors);
    }

    private async Task CreateProductExtender(ProductDTO productDTO, int productID)
    {
        // The null check comes after callers have already used productDTO, so in practice it only
        // guards direct calls.
        if (productDTO == null)
            throw new ArgumentNullException(nameof(productDTO));

        var productExtender = new ProductExtender
        {
            ExternalERPID = productDTO.ExternalERPID,
            NOPCProductID = productID
        };

        await _ProductExtenderRepository.InsertAsync(productExtender);
    }
    private async Task MapProductToCategory(Guid categoryERPId, int productID)
    {
        // ERP category IDs are compared as strings, ignoring case, against the Guid's default
        // lowercase "D" format.
        var categorySegment = await _segmentExtenderRepository.Table
            .FirstOrDefaultAsync(c => c.ExternalERPID.Equals(categoryERPId.ToString(), StringComparison.InvariantCultureIgnoreCase));

        if (categorySegment == null)
        {
            _insertErrors++;
            _stringBuilder.AppendLine($"Could not find segment extender with segmentCode: {categoryERPId}. Product with id {productID} could not be mapped to a category.");
            return;
        }

        var categoryNopCom = await _categoryRepository.Table
            .FirstOrDefaultAsync(c => c.Id == categorySegment.NOPCCategoryID);

        if (categoryNopCom == null)
        {
            _insertErrors++;
            _stringBuilder.AppendLine($"Category with ID {categorySegment.NOPCCategoryID} was not found. Product with id {productID} could not be mapped to a category.");
            return;
        }

        // Every mapping gets DisplayOrder 1, and no check is made for an existing link to the same
        // category.
        var productCategory = new ProductCategory
        {
            ProductId = productID,
            CategoryId = categoryNopCom.Id,
            DisplayOrder = 1,
            IsFeaturedProduct = false
        };

        await _productCategoryRepository.InsertAsync(productCategory);
    }

    private async Task CreateUrlRecord(Nop.Core.Domain.Catalog.Product product)
    {
        // A product without a name gets no slug, and this case is logged without being counted as
        // an error.
        if (string.IsNullOrWhiteSpace(product.Name))
        {
            _stringBuilder.AppendLine($"Error creating slug. Product name cannot be empty. ProductID: {product.Id}");
            return;
        }

        // vygenerování SEO slugu podle názvu
        var seName = await _urlRecordService.GetSeNameAsync(product.Name, true, true);

        // uložení slugu pro produkt
        await _urlRecordService.SaveSlugAsync(product, seName, 0);
    }

    /// <summary>
    /// The first DTO supplies the parent's data, and it is also looped over again as a variant.
    /// With three DTOs, three variants are created while the log reports a count of 2.
    /// </summary>
    public async Task InsertGroupedProduct(List<ProductDTO> variantGroup)
    {
        if (variantGroup == null || variantGroup.Count == 0)
            return;

        // Parent = hlavní produkt
        var parentDto = variantGroup.First();
        // When the parent fails, none of the variants are created.
        var parent = await CreateNopCommerceGroupedProduct(parentDto);

        if (parent == null)
        {
            _stringBuilder.AppendLine($"❌ Nepodařilo se vytvořit parent produkt pro PairCode: {parentDto.PairCode}");
            return;
        }

        // Vytvoření variant
        foreach (var dto in variantGroup)
        {
            await CreateVariantProduct(parent.Id, dto);
        }

        _stringBuilder.AppendLine($"✅ Vytvořena skupina variant (PairCode: {parentDto.PairCode}), ParentId: {parent.Id}, VariantCount: {variantGroup.Count - 1}");
    }

    private async Task<Nop.Core.Domain.Catalog.Product> CreateNopCommerceGroupedProduct(ProductDTO productDTO)
    {
        try
        {
            // The parent always has price 1 and stock 0. Its units are never set, because only the
            // variants carry units.
            var parentProduct = new Nop.Core.Domain.Catalog.Product
            {
                Name = productDTO.Name,
                ManufacturerPartNumber = productDTO.PartNumber,
                ShortDescription = productDTO.Description,
                Price = 1,
                StockQuantity = 0,
                ProductTypeId = (int)ProductType.GroupedProduct,
                VisibleIndividually = true,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };

            // Unlike single inserts, there is no Id 0 check here. The extender and links are
            // written with whatever Id the insert produced.
            await _ProductRepository.InsertAsync(parentProduct);

            // Vytvoření extenderu
            await CreateProductExtender(productDTO, parentProduct.Id);

            if (productDTO.Categories.Any())
            {
                foreach (var cat in productDTO.Categories)
                {
                    await MapProductToCategory(cat.CategoryId, parentProduct.Id);
                }
            }

            await CreateUrlRecord(parentProduct);

            return parentProduct;
        }
        catch (Exception ex)
        {
            _insertErrors++;
            _stringBuilder.AppendLine($"❌ Chyba při vytváření GroupedProduct ({productDTO.Name}): {ex.Message}");
            return null;
        }
    }

    private async Task CreateVariantProduct(int parentProductId, ProductDTO variantDTO)
    {
        try
        {
            // Variants are hidden individually and appear only through the parent. Their stock is
            // taken from the DTO without clamping, so negative values are kept.
            var variantProduct = new Nop.Core.Domain.Catalog.Product
            {
                Name = variantDTO.Name,
                ManufacturerPartNumber = variantDTO.PartNumber,
                ShortDescription = variantDTO.Description,
                Price = variantDTO.Price > 0 ? variantDTO.Price : 1,
                StockQuantity = variantDTO.StockQuantity,
                ProductTypeId = (int)ProductType.SimpleProduct,
                ParentGroupedProductId = parentProductId,
                VisibleIndividually = false,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };

            await _ProductRepository.InsertAsync(variantProduct);

            // Extender
            await CreateProductExtender(variantDTO, variantProduct.Id);

            // Kategorie
            if (variantDTO.Categories.Any())
            {
                foreach (var cat in variantDTO.Categories)
                {
                    await MapProductToCategory(cat.CategoryId, variantProduct.Id);
                }
            }

            await SetProductUnitAttribute(variantProduct.Id, variantDTO.Units);

            await CreateUrlRecord(variantProduct);

            _stringBuilder.AppendLine($"🟢 Vytvořena varianta '{variantProduct.Name}' (ParentID: {parentProductId})");
        }
        catch (Exception ex)
        {
            _insertErrors++;
            _stringBuilder.AppendLine($"❌ Chyba při vytváření varianty ({variantDTO.Name}): {ex.Message}");
        }
    }
}
