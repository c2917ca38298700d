/*
 * Creates nopCommerce categories for ERP records that have no extender row yet, then links new
 * children to new parents. InsertSegments loads all extenders once and calls InsertSegment for
 * each unseen DTO. That call writes the category, its extender row, an optional picture fetched
 * from the ERP API and a URL slug. Each new category ID is recorded by ERP ID, and the map goes to
 * MapParentSegmentsAsync at the end. Failures are written into a shared StringBuilder rather than
 * thrown, and its text is returned as the run report.
 */
using Fendalia.Nop.Utils;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Media;
using Nop.Services.Seo;
using System.Diagnostics;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;

/// <summary>
/// Handles inserting new categories into the system with enhanced monitoring
/// </summary>
public sealed class SegmentInsertProcessor
{
    /// <summary>
    /// Extender rows tie each category to its ERP ID; a matching row marks a DTO as already
    /// inserted.
    /// </summary>
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly IRepository<Category> _segmentRepository;
    /// <summary>
    /// Posts to the ERP API; used here only for the image lookup.
    /// </summary>
    private readonly IApiRequestExecutor _createApiRequest;
    private readonly IPictureService _pictureService;
    private readonly IUrlRecordService _urlRecordService;

    /// <summary>
    /// Report buffer used by every method; it is created once per instance and never cleared, so a
    /// second InsertSegments call on the same instance also returns the earlier call's lines.
    /// </summary>
    private StringBuilder _stringBuilder;

    public SegmentInsertProcessor(IRepository<CategoryExtender> segmentExtenderRepository, IRepository<Category> segmentRepository,
        IApiRequestExecutor createApiRequest, IPictureService pictureService, IUrlRecordService urlRecordService)
    {
        _segmentExtenderRepository = segmentExtenderRepository;
        _segmentRepository = segmentRepository;
        _createApiRequest = createApiRequest;
        _pictureService = pictureService;
        _urlRecordService = urlRecordService;
        _stringBuilder = new();
    }


    /// <summary>
    /// Returns a text report ending with counts and elapsed time; it does not throw, because
    /// per-DTO and outer failures are caught and logged.
    /// </summary>
    public async Task<string> InsertSegments(IEnumerable<CategoryDTO> segmentDTOs)
    {
        int insertErrors = 0;
        int insertCounter = 0;
        var stopwatch = Stopwatch.StartNew();
        // Maps ERP ID to the new category ID for this call only; parent links are resolved solely
        // against it.
        var segmentMap = new Dictionary<string, int>();
        try
        {
            // Loaded once before the loop and not refreshed. Two DTOs with the same ERP ID in one
            // batch are therefore both inserted, and the map keeps the second ID.
            var segmentExtenders = await _segmentExtenderRepository.GetAllAsync(query => query.Select(se => se));

            // Process segment inserts in sequence
            foreach (var dto in segmentDTOs)
            {
                // Exact, case-sensitive comparison against the stored text of the ERP ID.
                if (segmentExtenders.Any(se => se.ExternalERPID == dto.ExternalERPID.ToString()))
                    continue; // Skip if already exists

                try
                {
                    var segmentId = await InsertSegment(dto);

                    // InsertSegment returns 0 when one of its steps failed; such DTOs stay out of
                    // the map and get no parent link.
                    if (segmentId != 0)
                    {
                        segmentMap[dto.ExternalERPID] = segmentId;
                    }

                    insertCounter++;
                }
                catch (Exception ex)
                {
                    _stringBuilder.AppendLine($"Error inserting segment {dto.Name} (ID: {dto.ExternalERPID}): {ex.StackTrace}");
                    insertErrors++;
                }
            }
            // Runs after all inserts, so a parent listed after its child in the input has already
            // been created.
            await MapParentSegmentsAsync(segmentDTOs, segmentMap);
        }
        catch (Exception ex)
        {
            // Reached when loading extenders or mapping parents throws; the counters gathered so
            // far are still reported below.
            _stringBuilder.AppendLine($"Critical error in InsertSegments: {ex.Message}");
        }

        _stringBuilder.AppendLine("____________________________________________________");
        _stringBuilder.AppendLine($"Inserted {insertCounter} segments.");
        _stringBuilder.AppendLine($"{insertErrors} segment insert errors occurred.");
        _stringBuilder.AppendLine($"Segment insert took {stopwatch.Elapsed}.");

        return _stringBuilder.ToString();
    }

    /// <summary>
    /// Creates one category with fixed defaults: page size 6, template 1, published and shown in
    /// the top menu. The extender, picture and slug follow in that order. Because the extender is
    /// written right after the category, a later failure in the slug step leaves both rows in
    /// place, and the catch returns 0.
    /// </summary>
    private async Task<int> InsertSegment(CategoryDTO segmentDTO)
    {
        try
        {
            var segment = new Category
            {
                Name = segmentDTO.Name,
                PictureId = 0,
                PageSize = 6,
                Published = true,
                CreatedOnUtc = DateTime.UtcNow,
                UpdatedOnUtc = DateTime.UtcNow,
                CategoryTemplateId = 1,
                IncludeInTopMenu = true,
            };

            await _segmentRepository.InsertAsync(segment);
            // InsertAsync fills in the generated Id on the entity; 0 means none was assigned.
            var segmentId = segment.Id;

            if (segmentId != 0)
            {
                await CreateSegmentExtender(segmentDTO, segmentId);
                // Skipped when the DTO has no image ID, which leaves PictureId at 0.
                if (!string.IsNullOrEmpty(segmentDTO.ImageID))
                {
                    await InsertCategoryImageAsync(segmentDTO, segment);
                }
                await CreateUrlRecord(segment);
                return segmentId;
            }
            else
            {
                // Thrown into this method's own catch, which logs it and returns 0.
                throw new ArgumentException($"Category insert failed. Category ERP ID: {segmentDTO.ExternalERPID}");
            }

        }
        catch (Exception e)
        {
            _stringBuilder.AppendLine($"Category insert failed. Category ERP ID: {segmentDTO.ExternalERPID}. Exception: {e.StackTrace}");
        }

        return 0;
    }

    /// <summary>
    /// Logs and throws when the DTO is null; InsertSegment's catch turns that into a 0 result. The
    /// ERP ID is stored in its string form.
    /// </summary>
    private async Task CreateSegmentExtender(CategoryDTO segmentDTO, int segmentID)
    {
        if (segmentDTO == null)
        {
            _stringBuilder.AppendLine($"Error creating segmentExtender. segmentDTO is null. segmentID: {segmentID} ");
            throw new ArgumentNullException(nameof(segmentDTO));
        }

        var segmentExtender = new CategoryExtender
        {
            ExternalERPID = segmentDTO.ExternalERPID.ToString(),
            NOPCCategoryID = segmentID,
            CategoryCode = segmentDTO.CategoryCode
        };

        await _segmentExtenderRepository.InsertAsync(segmentExtender);
    }

    /// <summary>
    /// Sets ParentCategoryId only where both the child and its parent were inserted in this call.
    /// Example: new A (id 10) and new B with parent A (id 11) give the map {A:10, B:11}, so
    /// category 11 gets parent 10. If A already existed, B is logged as not found and keeps parent
    /// 0.
    /// </summary>
    private async Task MapParentSegmentsAsync(IEnumerable<CategoryDTO> segmentDTOs, Dictionary<string, int> segmentMap)
    {
        // Nothing to link when no category was inserted or the input is empty.
        if (segmentMap?.Count == 0 || segmentDTOs == null || !segmentDTOs.Any())
        {
            return;
        }
        var updatedCategories = new List<Category>();

        // DTOs skipped earlier as existing also pass through here and are logged as not found when
        // they name a parent.
        var dtosToUpdate = segmentDTOs.Where(s => !string.IsNullOrEmpty(s.ParentCategoryID));
        foreach (var dto in dtosToUpdate)
        {
            if (segmentMap.TryGetValue(dto.ExternalERPID, out int segmentId) &&
                segmentMap.TryGetValue(dto.ParentCategoryID, out int parentCategoryId))
            {
                try
                {
                    var category = await _segmentRepository.GetByIdAsync(segmentId);
                    if (category != null)
                    {
                        category.ParentCategoryId = parentCategoryId;
                        updatedCategories.Add(category);
                    }
                }
                catch (Exception ex)
                {
                    _stringBuilder.AppendLine($"Error updating parent segment {dto.ParentCategoryID} for {dto.ExternalERPID}: {ex.StackTrace}");
                }
            }
            else
            {
                _stringBuilder.AppendLine($"Parent segment for {dto.ExternalERPID} not found in map. Skipping.");
            }
        }
        if (updatedCategories.Any())
        {
            // All collected parent changes are written in one batched update after the loop.
            await _segmentRepository.UpdateAsync(updatedCategories);
        }
    }

    /// <summary>
    /// Fetches the image bytes from the ERP by ID, stores the first image as a picture and points
    /// the category at it. Errors are logged and swallowed, so an image problem never fails the
    /// category insert.
    /// </summary>
    private async Task InsertCategoryImageAsync(CategoryDTO segmentDTO, Category category)
    {
        try
        {
            // Get image data
            var iDDTO = new ImageIDDTO
            {
                ImageId = segmentDTO.ImageID
            };

            var imageResponse = await _createApiRequest.CallApiPost<ImageIDDTO, IEnumerable<ImageDTO>>("GetImageById", iDDTO);

            // With no image data the category keeps no picture; this is logged, not thrown.
            if (imageResponse?.DataObjects == null || !imageResponse.DataObjects.Any())
            {
                _stringBuilder.AppendLine($"No images found for category {category.Id}.");
                return;
            }

            // Only the first image is used when the API returns several.
            var image = imageResponse.DataObjects.First();

            // Create picture
            var picture = await _pictureService.InsertPictureAsync(image.FileImage, image.FileExtension, image.FileName);

            if (picture != null)
            {
                category.PictureId = picture.Id;
                await _segmentRepository.UpdateAsync(category);
            }
        }
        catch (Exception ex)
        {
            _stringBuilder.AppendLine($"Failed to insert image for category {category.Id}. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Gives the new category a slug built from its name; an empty name is logged, and the category
    /// is left without a slug.
    /// </summary>
    private async Task CreateUrlRecord(Category category)
    {
        if (string.IsNullOrWhiteSpace(category.Name))
        {
            _stringBuilder.AppendLine($"Failed to create urld record for category {category.Id}. Category name cannot be empty");
            return;
        }

        // The two true flags ask nopCommerce to convert non-ASCII characters and allow Unicode in
        // the slug; it is then made unique among existing slugs.
        var seName = await _urlRecordService.GetSeNameAsync(category.Name, true, true);
        seName = await _urlRecordService.ValidateSeNameAsync(category, seName, category.Name, true);
        await _urlRecordService.SaveSlugAsync(category, seName);
    }
}
