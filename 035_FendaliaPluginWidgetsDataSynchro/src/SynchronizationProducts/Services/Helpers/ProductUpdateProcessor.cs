/*
 * Applies incoming product data to existing store products and keeps their category link and URL
 * record current. UpdateProduct writes the product's core columns with a parameterized SQL UPDATE
 * over the configured connection string and then refreshes the URL record.
 * UpdateProductCategoryAsync maps an ERP category code to a store category through
 * CategoryExtender rows and points the product's category mapping at it. Most failures increment
 * _updateErrors, while failures and mapping notes are appended to _stringBuilder, and SQL update
 * time accumulates in _totalProductUpdateProcessingTime; all of this state lives as long as the
 * instance.
 */
using System.Diagnostics;
using System.Text;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;
using Microsoft.Data.SqlClient;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Services.Logging;
using Microsoft.Extensions.Configuration;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Services.Helpers;

public sealed class ProductUpdateProcessor
{
    public ProductUpdateProcessor(IConfiguration configuration,
        IRepository<ProductCategory> productCategoryRepository,
        IRepository<Category> categoryRepository, IRepository<CategoryExtender> segmentExtenderRepository,
        IUrlRecordHelper urlHelper, ILogger logger)
    {
        _ConnectionString = configuration.GetConnectionString("ConnectionString");
        _productCategoryRepository = productCategoryRepository;
        _categoryRepository = categoryRepository;
        _segmentExtenderRepository = segmentExtenderRepository;
        _urlHelper = urlHelper;
        _stringBuilder = new(); 
    }

    /// <summary>
    /// A zero NOPCProductID skips the SQL update but still refreshes the URL record from the passed
    /// product; a null product counts one error and changes nothing.
    /// </summary>
    public async Task UpdateProduct(ProductExtender extender, ProductDTO dto, Product product)
    {       
        if (product is not null)
        {
            if (extender.NOPCProductID != default)
            {
                // Only the SQL update is timed; the URL record work is left out of the total.
                var stopwatch = Stopwatch.StartNew();
                await UpdateNopCommerceProductAsync(extender.NOPCProductID, dto);
                stopwatch.Stop();
                _totalProductUpdateProcessingTime += stopwatch.ElapsedMilliseconds;
            }
            await UpdateUrlRecord(product); 
        }
        else
        {
            _updateErrors++;
            _stringBuilder.AppendLine($"Product update failed. Product with id {extender.NOPCProductID} was not found. ProductExtender ID: {extender.Id}");
        }
    }

    private async Task UpdateNopCommerceProductAsync(int productId, ProductDTO dto)
    {
        try
        {
            // The table name comes from nopCommerce's name mapping, so the UPDATE targets the same
            // table the repositories use.
            var tableName = NameCompatibilityManager.GetTableName(typeof(Product));
            // Price overwrites only when it is above 0. Stock that is negative or missing is sent
            // as NULL, and NULL >= 0 is not true in SQL, so the ELSE keeps the stored value; for
            // example, -3 leaves stock unchanged. Name, part number and description are always
            // overwritten.
            string sqlUpdate = $@"
        UPDATE {tableName}
        SET 
            Name = @Name,
            {nameof(Product.ManufacturerPartNumber)} = @PartNumber,
            ShortDescription = @Description,
            Price = CASE WHEN @Price > 0 THEN @Price ELSE Price END,
            StockQuantity = CASE WHEN @StockQuantity >= 0 THEN @StockQuantity ELSE StockQuantity END
        WHERE Id = @ProductId";

            using (SqlConnection connection = new(_ConnectionString))
            using (SqlCommand command = new(sqlUpdate, connection))
            {
                // AddWithValue cannot send a C# null, so null strings are passed as DBNull and
                // stored as NULL.
                command.Parameters.AddWithValue("@Name", dto.Name ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@PartNumber", dto.PartNumber ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@Description", dto.Description ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@Price", dto.Price);
                command.Parameters.AddWithValue("@StockQuantity", dto.StockQuantity.HasValue && dto.StockQuantity.Value >= 0 ? dto.StockQuantity.Value : (object)DBNull.Value);
                command.Parameters.AddWithValue("@ProductId", productId);

                connection.Open();
                await command.ExecuteNonQueryAsync();
            }
        }
        catch (Exception e)
        {
            // The exception stops here, so UpdateProduct still goes on to refresh the URL record
            // for this product.
            _updateErrors++;
            _stringBuilder.AppendLine($"Error updating NopCommerce Product (ID: {productId}): {e.Message}; {e.StackTrace}");
        }
    }

    public async Task UpdateProductCategoryAsync(string categoryERPId, int productID)
    {
        // The ERP code is matched against ExternalERPID; a missing extender or a missing category
        // each count one error and leave the product's mapping untouched.
        var categorySegment = await _segmentExtenderRepository.Table
            .FirstOrDefaultAsync(c => c.ExternalERPID == categoryERPId);

        if (categorySegment is null)
        {
            _updateErrors++;
            _stringBuilder.AppendLine(
                $"Could not find segment extender with segmentCode: {categoryERPId}. Product with id {productID} could not be updated.");
            return;
        }

        var category = await _categoryRepository.Table
            .FirstOrDefaultAsync(c => c.Id == categorySegment.NOPCCategoryID);

        if (category is null)
        {
            _updateErrors++;
            _stringBuilder
                .AppendLine($"Category with ID {categorySegment.NOPCCategoryID} was not found. Product with id {productID} could not be updated.");
            return;
        }

        // Only one existing mapping per product is read and retargeted, whatever other category
        // links the product has.
        var productCategory = await _productCategoryRepository
            .Table.FirstOrDefaultAsync(pc => pc.ProductId == productID);

        if (productCategory is null)
        {
            // A missing mapping is created with DisplayOrder 1 and not featured; this is noted in
            // the text log but not counted as an error.
            var newProductCategory = new ProductCategory()
            {
                ProductId = productID,
                CategoryId = category.Id,
                DisplayOrder = 1,
                IsFeaturedProduct = false
            };
            await _productCategoryRepository.InsertAsync(newProductCategory);

            _stringBuilder.
                AppendLine($"No category mapping found for product {productID}. New category mapping created with id {category.Id}.");
            return;
        }
        
        // When the mapping already points at the resolved category, nothing is written or logged.
        if (productCategory.CategoryId == category.Id) return;

        productCategory.CategoryId = category.Id;
        await _productCategoryRepository.UpdateAsync(productCategory);

        _stringBuilder.AppendLine($"Category mapping for product {productID} updated to category ID {category.Id}.");
    }

    private async Task UpdateUrlRecord(Product product)
    {
        // A non-empty return value is an error message; it is appended to the log text but, unlike
        // other failures, not counted in _updateErrors.
        var errorMsg = await _urlHelper.CreateOrUpdateUrlRecordAsync(product.Name, "Product", product);

        if (!string.IsNullOrEmpty(errorMsg))
        {
            _stringBuilder.AppendLine($"{nameof(ProductUpdateProcessor)}: UpdateUrlRecord error: {errorMsg} ProductID {product.Id}");
        }
    }

    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly IUrlRecordHelper _urlHelper;
    /// <summary>
    /// Text record of failures and mapping changes gathered across every call on this instance.
    /// </summary>
    StringBuilder _stringBuilder;
    string _ConnectionString;
    /// <summary>
    /// Counts failed lookups and updates; URL record errors are not included.
    /// </summary>
    int _updateErrors;
    /// <summary>
    /// Milliseconds summed over all timed SQL product updates.
    /// </summary>
    long _totalProductUpdateProcessingTime;
}
