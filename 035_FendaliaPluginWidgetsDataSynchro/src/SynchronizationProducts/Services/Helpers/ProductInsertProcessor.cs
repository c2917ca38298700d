/*
 * Builds shop products from ERP product DTOs along two paths. For a single item, InsertProduct
 * fills a simple product with fixed defaults and clamped price and stock, and hands it back
 * unsaved. For a group, InsertGroupedProduct saves a grouped parent from the first DTO and a
 * hidden simple product for each other DTO. Each saved product gets an extender linking its ERP id
 * and an SEO slug, and the product is inserted first because both of these need its generated Id.
 * Errors are caught per product, counted in _insertErrors and written, with progress messages,
 * into one StringBuilder that the instance keeps across calls.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using Fendalia.Plugin.Widgets.ProductAttachments.Services.Implementations;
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
using Nop.Core.Caching;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;


public sealed class ProductInsertProcessor
    {
    private readonly IRepository<ProductExtender> _ProductExtenderRepository;
    private readonly IRepository<global::Nop.Core.Domain.Catalog.Product> _ProductRepository;
    private readonly IApiRequestExecutor _CreateApiRequest;
    private readonly IPictureService _pictureService;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly IRepository<ProductAttachmentEntity> _productAttachmentRepository;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly ProductUnitHelper _productUnitHelper;
    private readonly ProductAttachmentService _productAttachmentService;
    private readonly IUrlRecordService _urlRecordService;
    /// <summary>
    /// Created once in the constructor and only appended to afterwards, so it collects the messages
    /// of every call made on this instance.
    /// </summary>
    private StringBuilder _stringBuilder;
    /// <summary>
    /// Incremented once for each product whose creation throws, in both the simple path and the
    /// grouped path.
    /// </summary>
    private int _insertErrors;
    private long _totalImageProcessingTime = 0;
    private long _totalAttachmentProcessingTime = 0;
    public ProductInsertProcessor(
        IRepository<ProductExtender> productExtenderRepository,
        IRepository<global::Nop.Core.Domain.Catalog.Product> productRepository,
        IApiRequestExecutor createApiRequest,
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

    public IRepository<ProductExtender> ProductExtenderRepository { get; }

    /// <summary>
    /// Builds the shop product for an ERP item; the caller saves it with the rest of the batch and
    /// then adds its extender, slug, categories, units and stores.
    /// </summary>
    public async Task<global::Nop.Core.Domain.Catalog.Product> InsertProduct(ProductDTO productDTO)
    {
        return await CreateNopCommerceProduct(productDTO);
    }

    /// <summary>
    /// Returns the product, not saved yet, or null when an exception is thrown.
    /// </summary>
    private async Task<global::Nop.Core.Domain.Catalog.Product> CreateNopCommerceProduct(ProductDTO productDTO)
    {
        try
        {
            // A null or non-positive Price becomes 1, because null > 0 is false: null or 0 gives
            // 1, while 12.5 stays 12.5. A null OldPrice becomes 0. Stock of -3 or null becomes 0,
            // while 5 stays 5. The order limits, template 1 and the simple product type are the
            // same for every product built here.
            var nopCommerceProduct = new global::Nop.Core.Domain.Catalog.Product
            {
                Name = productDTO.Name,
                ManufacturerPartNumber = productDTO.PartNumber,
                ShortDescription = productDTO.Description,
                Price = productDTO.Price > 0 ? productDTO.Price.Value : 1,
                OldPrice = productDTO.OldPrice ?? 0,
                StockQuantity = productDTO.StockQuantity > 0 ? productDTO.StockQuantity.Value : 0, // Ensure non-negative stock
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

            // Returned without a repository call, so the product has no Id yet and cannot get an
            // extender or a slug until the caller saves it.
            return nopCommerceProduct;
        }
        catch (Exception ex)
        {
            // The error is recorded and null is returned instead of rethrowing, so callers must
            // expect a null product.
            _insertErrors++;
            _stringBuilder.AppendLine($"❌ Error creating new NopCommerce product. ERP Id: {productDTO.ExternalERPID}. Exception: {ex.Message}; {ex.StackTrace}");
            return null;
        }
    }

    private async Task CreateProductExtender(ProductDTO productDTO, int productID)
    {
        // Guards the ERP id read below. productID must be the Id the repository assigned when the
        // product was inserted.
        if (productDTO == null)
            throw new ArgumentNullException(nameof(productDTO));

        var productExtender = new ProductExtender
        {
            ExternalID = productDTO.ExternalERPID,
            NOPCProductID = productID
        };

        await _ProductExtenderRepository.InsertAsync(productExtender);
    }
    private async Task CreateUrlRecord(global::Nop.Core.Domain.Catalog.Product product)
    {
        // No slug can be derived without a name, so the product is left without a URL record and
        // only a message is logged.
        if (string.IsNullOrWhiteSpace(product.Name))
        {
            _stringBuilder.AppendLine($"Error creating slug. Product name cannot be empty. ProductID: {product.Id}");
            return;
        }

        // vygenerování SEO slugu podle názvu
        var seName = await _urlRecordService.GetSeNameAsync(product.Name, true, true);
        // Adjusts the generated name so it does not clash with another entity's slug. It is passed
        // the product itself, so it runs after the product is inserted.
        seName = await _urlRecordService.ValidateSeNameAsync(product, seName, product.Name, true);

        // uložení slugu pro produkt
        await _urlRecordService.SaveSlugAsync(product, seName, 0);
    }

    /// <summary>
    /// The first DTO supplies the parent's data; the others become its variants.
    /// </summary>
    public async Task InsertGroupedProduct(List<ProductDTO> variantGroup)
    {
        // A null or empty group creates nothing and logs no message.
        if (variantGroup == null || variantGroup.Count == 0)
            return;

        // Parent = hlavní produkt
        var parentDto = variantGroup.First();
        var parent = await CreateNopCommerceGroupedProduct(parentDto);

        // When the parent fails, no variant of the group is created, because each variant needs
        // the parent's Id.
        if (parent == null)
        {
            _stringBuilder.AppendLine($"❌ Nepodařilo se vytvořit parent produkt pro PairCode: {parentDto.PairCode}");
            return;
        }

        // Vytvoření variant
        foreach (var dto in variantGroup.Skip(1))
        {
            // Each variant catches its own errors, so one failed variant does not stop the rest.
            await CreateVariantProduct(parent.Id, dto);
        }

        // VariantCount is the group size minus one, not the number of variants created: a group of
        // 4 logs 3 even when one variant failed.
        _stringBuilder.AppendLine($"✅ Vytvořena skupina variant (PairCode: {parentDto.PairCode}), ParentId: {parent.Id}, VariantCount: {variantGroup.Count - 1}");
    }

    private async Task<global::Nop.Core.Domain.Catalog.Product> CreateNopCommerceGroupedProduct(ProductDTO productDTO)
    {
        try
        {
            // The parent ignores the DTO's price and stock and always gets price 1 and stock 0;
            // only its variants carry the DTO values.
            var parentProduct = new global::Nop.Core.Domain.Catalog.Product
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

            // Inserted before the extender and the slug, because both use the Id assigned by this
            // insert.
            await _ProductRepository.InsertAsync(parentProduct);

            // Vytvoření extenderu
            await CreateProductExtender(productDTO, parentProduct.Id);

            await CreateUrlRecord(parentProduct);

            return parentProduct;
        }
        catch (Exception ex)
        {
            // A failure after the insert, in the extender or slug step, also lands here, so null
            // is returned while the parent row saved above remains.
            _insertErrors++;
            _stringBuilder.AppendLine($"❌ Chyba při vytváření GroupedProduct ({productDTO.Name}): {ex.Message}");
            return null;
        }
    }

    private async Task CreateVariantProduct(int parentProductId, ProductDTO variantDTO)
    {
        try
        {
            // Unlike the simple path, stock is not clamped here: null becomes 0, but -3 stays -3.
            // Price falls back to 1 as it does there. VisibleIndividually false, together with
            // ParentGroupedProductId, ties the variant to its parent instead of listing it on its
            // own.
            var variantProduct = new global::Nop.Core.Domain.Catalog.Product
            {
                Name = variantDTO.Name,
                ManufacturerPartNumber = variantDTO.PartNumber,
                ShortDescription = variantDTO.Description,
                Price = variantDTO.Price > 0 ? variantDTO.Price.Value : 1,
                StockQuantity = variantDTO.StockQuantity ?? 0,
                ProductTypeId = (int)ProductType.SimpleProduct,
                ParentGroupedProductId = parentProductId,
                VisibleIndividually = false,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow
            };

            await _ProductRepository.InsertAsync(variantProduct);

            // Extender; categories and units come from the envelope afterwards
            await CreateProductExtender(variantDTO, variantProduct.Id);

            await CreateUrlRecord(variantProduct);

            _stringBuilder.AppendLine($"🟢 Vytvořena varianta '{variantProduct.Name}' (ParentID: {parentProductId})");
        }
        catch (Exception ex)
        {
            // The error is recorded and swallowed, so InsertGroupedProduct continues with the next
            // variant.
            _insertErrors++;
            _stringBuilder.AppendLine($"❌ Chyba při vytváření varianty ({variantDTO.Name}): {ex.Message}");
        }
    }
}
