/*
 * Refreshes categories that already have an extender row, using the matching ERP DTOs.
 * UpdateSegments walks every stored extender and pairs it with the first DTO whose ERP ID matches,
 * ignoring case. It then calls Update, which rewrites the extender's category code with direct
 * SQL. On the linked category, Update then refreshes the parent link, the picture and the URL
 * slug. DTOs with no extender are not touched here, and errors are collected in a shared
 * StringBuilder that is returned as the report.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Media;
using Nop.Services.Seo;
using System.Diagnostics;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;

/// <summary>
/// Handles updating existing categories with enhanced monitoring
/// </summary>
public sealed class SegmentUpdateProcessor
{
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IPictureService _pictureService;
    private readonly IApiRequestExecutor _createApiRequest;
    private readonly IUrlRecordService _urlRecordService;

    /// <summary>
    /// Read from the configuration key ConnectionString; used only for the direct SQL update of the
    /// category code.
    /// </summary>
    private string _connectionString;
    /// <summary>
    /// Used by all methods and never cleared, so reports accumulate across calls on one instance.
    /// </summary>
    private StringBuilder _stringBuilder;

    public SegmentUpdateProcessor(IRepository<CategoryExtender> segmentExtenderRepository, IRepository<Category> categoryRepository, 
        IPictureService pictureService, IApiRequestExecutor createApiRequest, IUrlRecordService urlRecordService, IConfiguration configuration)
    {
        _segmentExtenderRepository = segmentExtenderRepository;
        _categoryRepository = categoryRepository;
        _pictureService = pictureService;
        _createApiRequest = createApiRequest;
        _urlRecordService = urlRecordService;
        _connectionString = configuration.GetConnectionString("ConnectionString");
        _stringBuilder = new();
    }

    /// <summary>
    /// Returns a text report ending with counts and elapsed time; errors are logged rather than
    /// thrown.
    /// </summary>
    public async Task<string> UpdateSegments(IEnumerable<CategoryDTO> segmentDTOs)
    {
        int updateErrors = 0;
        int updateCounter = 0;
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // Work is driven by the stored extenders, not the input: each extender is looked up in
            // the DTO list, so n extenders and m DTOs mean up to n × m comparisons.
            var segmentExtenders = await _segmentExtenderRepository.GetAllAsync(query => query.Select(se => se));

            // Process segment updates in sequence
            foreach (var extender in segmentExtenders)
            {
                // Case-insensitive match, so a lowercase stored ID still pairs with an upper-case
                // one; with duplicate ERP IDs in the input, only the first DTO is used.
                var dto = segmentDTOs.FirstOrDefault(dto =>
                    dto.ExternalERPID.ToString().Equals(extender.ExternalERPID, StringComparison.InvariantCultureIgnoreCase));

                if (dto != null)
                {
                    try
                    {
                        await Update(extender, dto);
                        updateCounter++;
                    }
                    catch (Exception ex)
                    {
                        _stringBuilder.AppendLine($"Error updating segment with ID {extender.NOPCCategoryID}: {ex.Message}");
                        updateErrors++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Reached when loading extenders fails; the counters are still reported.
            _stringBuilder.AppendLine($"Critical error in UpdateSegments: {ex.Message}");
        }

        stopwatch.Stop();

        _stringBuilder.AppendLine("____________________________________________________");
        _stringBuilder.AppendLine($"Updated {updateCounter} segments.");
        _stringBuilder.AppendLine($"{updateErrors} segment update errors occurred.");
        _stringBuilder.AppendLine($"Segment update took {stopwatch.Elapsed}.");

        return _stringBuilder.ToString();
    }

    /// <summary>
    /// Applies one DTO to one extender and its category in the order code, parent, image, slug. Any
    /// exception, including a missing category or an empty name, is logged here and not rethrown.
    /// </summary>
    private async Task Update(CategoryExtender extender, CategoryDTO dto)
    {
        try
        {
            // Parameterized statement that changes only the code on the extender row, keyed by the
            // extender's own Id rather than the category ID.
            string query = @"
                UPDATE CategoryExtender
                SET 
                    CategoryCode = @Code
                WHERE ID = @ID";

            // SqlCommand code

            using(var sqlconnection = new SqlConnection(_connectionString))
            {
                using (var sqlcommand = new SqlCommand(query, sqlconnection))
                {
                    sqlcommand.Parameters.AddWithValue("@Code", dto.CategoryCode);
                    sqlcommand.Parameters.AddWithValue("@ID", extender.Id);

                    // Opened and executed synchronously on a new connection per extender; the
                    // using blocks close it even when the command throws.
                    sqlconnection.Open();

                    sqlcommand.ExecuteNonQuery();
                }
            }

            // Loaded after the SQL update, so a missing category still leaves the new code saved
            // before the exception below.
            var category = await _categoryRepository.Table.FirstOrDefaultAsync(c => c.Id == extender.NOPCCategoryID);

            if (category != null)
            {
                await UpdateParentCategoryAsync(dto, category);
                await UpdateCategoryImageAsync(dto, category);
                await UpdateUrlRecord(category);
            }
            else
            {
                throw new Exception($"Segment update failed. Segment with id {extender.NOPCCategoryID} was not found. SegmentExtender ID: {extender.Id}");
            }

        }
        catch (Exception ex)
        {
            _stringBuilder.AppendLine($"Segment update failed. Segment ERP ID: {dto.ExternalERPID}. SegmentExtender nopCom ID: {extender.Id} Exception: {ex.StackTrace}");
        }
    }

    /// <summary>
    /// Links the category to the category whose extender carries the DTO's parent ERP ID. An empty
    /// or unknown parent ID leaves the current parent as it is, so a link is never cleared here.
    /// The row is written only when the parent ID actually changes.
    /// </summary>
    private async Task UpdateParentCategoryAsync(CategoryDTO dto, Category category)
    {

            // Update parent category if provided
            if (!string.IsNullOrEmpty(dto.ParentCategoryID))
            {
                var parentSegmentExtender = await _segmentExtenderRepository.Table.FirstOrDefaultAsync(
                    se => se.ExternalERPID == dto.ParentCategoryID);

                if (parentSegmentExtender != null && category.ParentCategoryId != parentSegmentExtender.NOPCCategoryID)
                {
                    category.ParentCategoryId = parentSegmentExtender.NOPCCategoryID;
                    await _categoryRepository.UpdateAsync(category);
                }
            }
    }

    /// <summary>
    /// Replaces the category picture when the ERP image bytes differ from the stored ones.
    /// Identical bytes mean nothing is written. Different bytes delete the old picture, insert the
    /// new one and save the new PictureId. A missing image ID or an empty response leaves the
    /// picture unchanged; errors are logged.
    /// </summary>
    private async Task UpdateCategoryImageAsync(CategoryDTO dto, Category category)
    {

            var newImageData = dto.ImageID;
            if (string.IsNullOrEmpty(newImageData))
                return;

            try
            {
                // Get image data
                var iDDTO = new ImageIDDTO
                {
                    ImageId = dto.ImageID
                };

                var imageResponse = await _createApiRequest.CallApiPost<ImageIDDTO, IEnumerable<ImageDTO>>("GetImageById", iDDTO);

                if (imageResponse?.DataObjects == null || !imageResponse.DataObjects.Any())
                    return;

                var image = imageResponse.DataObjects.First();

                // Check if need to update image
                var currentPicture = await _pictureService.GetPictureByIdAsync(category.PictureId);

                if (currentPicture != null)
                {
                    var currentBinary = await _pictureService.GetPictureBinaryByPictureIdAsync(currentPicture.Id);

                    // SequenceEqual compares every byte, so any change in the file counts as a new
                    // image.
                    if (currentBinary.BinaryData.SequenceEqual(image.FileImage))
                    {
                        return; // Images match, don't update
                    }

                    // The old picture is removed before the new one is inserted, so the replaced
                    // picture does not stay behind in the media store.
                    await _pictureService.DeletePictureAsync(currentPicture);
                }

                // Insert new picture
                var picture = await _pictureService.InsertPictureAsync(image.FileImage, image.FileExtension, image.FileName);

                if (picture != null)
                {
                    category.PictureId = picture.Id;
                    await _categoryRepository.UpdateAsync(category);
                }
            }
            catch (Exception ex)
            {
                _stringBuilder.AppendLine($"Failed to update image for category {category.Id}. Exception: {ex.Message}");
            }
    }

    /// <summary>
    /// Recomputes the slug from the current name and saves it only when it differs, ignoring case,
    /// from the active slug for language 0. An empty name throws, and Update logs it.
    /// </summary>
    private async Task UpdateUrlRecord(Category category)
    {
        // Check for empty category name to avoid ArgumentNullException
        if (string.IsNullOrWhiteSpace(category.Name))
        {
            throw new ArgumentException("Category name cannot be empty", nameof(category));
        }

        var currentSlug = await _urlRecordService.GetActiveSlugAsync(category.Id, "Category", 0);
        var newSlug = await _urlRecordService.GetSeNameAsync(category.Name, true, true);
        // Validation can change the slug to keep it unique, so the validated result, not the raw
        // name, is what gets compared.
        newSlug = await _urlRecordService.ValidateSeNameAsync(category, newSlug, category.Name, true);

        if (!string.Equals(currentSlug, newSlug, StringComparison.OrdinalIgnoreCase))
        {
            await _urlRecordService.SaveSlugAsync(category, newSlug);
        }
    }
}
