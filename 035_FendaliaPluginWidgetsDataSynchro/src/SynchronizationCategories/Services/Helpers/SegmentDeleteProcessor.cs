/*
 * Removes stored categories that the incoming ERP list no longer contains. It collects the
 * incoming IDs as strings and loads every extender row whose ExternalERPID is not among them. For
 * each such row, it deletes the category's picture, its URL records, the category itself and
 * finally the extender row. Each row's work is wrapped in its own try block, so one failure is
 * recorded and the loop continues. All messages accumulate in one StringBuilder that is returned
 * as the report.
 */
using Nop.Data;
using Nop.Services.Logging;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Services.Seo;
using Nop.Services.Catalog;
using Nop.Services.Media;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Nop.Core.Domain.Seo;
using System.Text;
using System.Diagnostics;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;

public sealed class SegmentDeleteProcessor
{
    private readonly IRepository<CategoryExtender> _segmentExtenderRepository;
    private readonly IRepository<global::Nop.Core.Domain.Catalog.Category> _categoryRepository;
    private readonly ICategoryService _categoryService;
    private readonly IPictureService _pictureService;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IRepository<UrlRecord> _urlRecordRepository;
    /// <summary>
    /// Created once per instance and never cleared. Under the scoped registration, a second call in
    /// the same scope returns the earlier call's lines as well.
    /// </summary>
    private StringBuilder _stringBuilder;

    public SegmentDeleteProcessor(
        IRepository<CategoryExtender> segmentExtenderRepository,
        IRepository<global::Nop.Core.Domain.Catalog.Category> categoryRepository,
        ICategoryService categoryService,
        IPictureService pictureService,
        IUrlRecordService urlRecordService,
        IRepository<UrlRecord> urlRecordRepository
        )
    {
        _segmentExtenderRepository = segmentExtenderRepository;
        _categoryRepository = categoryRepository;
        _categoryService = categoryService;
        _pictureService = pictureService;
        _urlRecordService = urlRecordService;
        _urlRecordRepository = urlRecordRepository;
        _stringBuilder = new StringBuilder();
    }

    public async Task<string> DeleteSegmentsAsync(IEnumerable<CategoryDTO> segmentDTOs)
    {
        var stopwatch = Stopwatch.StartNew();

        // IDs are compared as strings against the extender column. For example, DTO IDs 5 and 7
        // give {"5","7"}, so stored rows "5", "7" and "9" select only "9". An empty input would
        // select every row.
        var ms5IdsFromDto = new HashSet<string>(
            segmentDTOs.Select(dto => dto.ExternalERPID.ToString()).Distinct());

        var segmentsToDelete = await _segmentExtenderRepository.Table
            .Where(se => !ms5IdsFromDto.Contains(se.ExternalERPID))
            .Select(se => new { se.NOPCCategoryID, se.Id })
            .ToListAsync();

        foreach (var segment in segmentsToDelete)
        {
            try
            {
                var category = await _categoryService.GetCategoryByIdAsync(segment.NOPCCategoryID);
                // The extender row is kept when its category is missing, so the same row is
                // selected again on the next run.
                if (category == null)
                {
                    _stringBuilder.AppendLine($"Category not found. CategoryID: {segment.NOPCCategoryID}");
                    continue; 
                }
                // A PictureId of 0 means no picture is attached.
                if (category.PictureId > 0)
                {
                    var picture = await _pictureService.GetPictureByIdAsync(category.PictureId);
                    if (picture != null)
                    {
                        await _pictureService.DeletePictureAsync(picture);
                    }
                }
                // URL slugs are tied to the category by EntityId and the entity name "Category"
                // and are removed before the category itself.
                var urlRecords = await _urlRecordRepository.Table
                .Where(ur => ur.EntityId == category.Id && ur.EntityName == "Category")
                .ToListAsync();

                if (urlRecords.Any())
                {
                    await _urlRecordService.DeleteUrlRecordsAsync(urlRecords);
                }     
                
                await _categoryService.DeleteCategoryAsync(category);

                // Only Id and NOPCCategoryID were loaded, so a stub carrying just the key is
                // passed to the repository.
                await _segmentExtenderRepository.DeleteAsync(new CategoryExtender { Id = segment.Id });
            }

            catch (Exception ex)
            {
                // Only the stack trace is recorded, not the exception message.
                _stringBuilder.AppendLine($"Error deleting category {segment.NOPCCategoryID}: {ex.StackTrace}");
            }
        }

        stopwatch.Stop();

        _stringBuilder.AppendLine($"____________________________________________________");
        // The count covers every selected row, including ones skipped as not found or that failed,
        // not just successful deletions.
        _stringBuilder.AppendLine($"Deleted {segmentsToDelete.Count} segments.");
        _stringBuilder.AppendLine($"Segments deletion took {stopwatch.Elapsed}.");

        return _stringBuilder.ToString();
    }
}
