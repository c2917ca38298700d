/*
 * Runs category synchronization from either a supplied list or a named API endpoint, passing the
 * same list to an update, an insert and a delete processor in that fixed order. The list overload
 * logs the outcome to the nopCommerce logger and returns a flag, while the endpoint overload
 * returns the summary or an error message as text. ProcessSegments blocks on each processor task
 * before starting the next and times the whole run.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services.Helpers;
using Nop.Data;
using Nop.Services.Logging;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Services;

public class SynchroSegmentJobService : ISynchroSegmentJobService
{
    private readonly ICreateApiRequest _createApiRequest;
    private readonly SegmentInsertProcessor _inserter;
    private readonly SegmentUpdateProcessor _updator;
    private readonly SegmentDeleteProcessor _deletor;

    private readonly ILogger _nopLogger;

    public SynchroSegmentJobService(
        ICreateApiRequest createApiRequest,
        SegmentInsertProcessor inserter,
        SegmentUpdateProcessor updator,
        SegmentDeleteProcessor deletor,
        ILogger nopLogger
    ) {
        _createApiRequest = createApiRequest;
        _inserter = inserter;
        _updator = updator;
        _deletor = deletor;
        _nopLogger = nopLogger;
    }

    /// <summary>
    /// Null or empty input is logged as an error and gives false, and any exception from processing
    /// also gives false; otherwise the summary is logged as information and true is returned.
    /// </summary>
    public async Task<bool> Execute(IEnumerable<CategoryDTO> segmentDTOlist)
    {
        if (segmentDTOlist == null || !segmentDTOlist.Any())
        {
            return await LogErrorAsync("List is null or empty.");
        }
        try
        {
            string outputInfo = ProcessSegments(segmentDTOlist);
            await _nopLogger.InformationAsync($"{nameof(SynchroSegmentJobService)}: Synchronization completed. {outputInfo}");
            return true;
        }
        catch (Exception ex)
        {
            await _nopLogger.ErrorAsync($"{nameof(SynchroSegmentJobService)}: {ex}");
            return false;
        }
    }

    /// <summary>
    /// Nothing in this overload writes to the logger: success, empty data and exceptions all come
    /// back as text for the caller to handle.
    /// </summary>
    public string Execute(string endpointName)
    {
        if (string.IsNullOrWhiteSpace(endpointName))
        {
            return LogError("Endpoint name cannot be null or empty.");
        }

        try
        {
            var response = _createApiRequest.CallApi<List<CategoryDTO>>(endpointName);
            // An empty list is refused like a missing one.
            return response?.DataObjects != null && response.DataObjects.Any()
                ? ProcessSegments(response.DataObjects)
                : LogError("The API response or its data is null.");
        }
        catch (Exception ex)
        {
            return LogException("Error during segment synchronization", ex);
        }
    }

    private string ProcessSegments(IEnumerable<CategoryDTO> segments)
    {
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // The same order as for customers: update, then insert, then delete, each one finished
        // before the next starts.
        var updateResult = _updator.UpdateSegments(segments);
        // GetAwaiter().GetResult() rethrows the task's own exception rather than an
        // AggregateException, so the callers' catch blocks record the original error.
        updateResult.GetAwaiter().GetResult();
        var insertResult = _inserter.InsertSegments(segments);
        insertResult.GetAwaiter().GetResult();
        var deleteResult = _deletor.DeleteSegmentsAsync(segments);
        deleteResult.GetAwaiter().GetResult();
        stopwatch.Stop();
        // Reading .Result below does not block, because each task has already completed; Count()
        // enumerates the sequence once more after the processors have used it.
        string result = $"Processed {segments.Count()} segments. Time taken: {stopwatch.Elapsed} Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";
        // The detailed text, with each step's result, is returned.
        string resultInfo = $@"
                {result}
                
                Update result: {updateResult.Result}
                Insert result: {insertResult.Result}
                Delete result: {deleteResult.Result}";
        return resultInfo;
    }

    /// <summary>
    /// Only formats the message with the class name and local time; it writes nothing to any
    /// logger.
    /// </summary>
    private string LogError(string message)
    {
        return $"{nameof(SynchroSegmentJobService)}: {message}. Datetime {DateTime.Now}";
    }

    private async Task<bool> LogErrorAsync(string message)
    {
        string result = $"{nameof(SynchroSegmentJobService)}: {message}. Datetime {DateTime.Now}";
        await _nopLogger.ErrorAsync(result);
        return false;
    }

    /// <summary>
    /// The exception's ToString output, including its stack trace, goes into the returned text.
    /// </summary>
    private string LogException(string context, Exception ex)
    {
        return $"{nameof(SynchroSegmentJobService)}: {context}: {ex}. Datetime {DateTime.Now}";
    }
}
