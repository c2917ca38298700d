/*
 * Runs a category synchronization either from a list the caller supplies or from a list fetched by
 * endpoint name through ICreateApiRequest. Both paths funnel into ProcessSegments, which runs the
 * update, insert and delete processors one after another on the same list and returns a combined
 * text report. The async overload writes its outcome to the nop logger and returns a bool. The
 * string overload writes nothing to the logger. It returns the report or an error text to its
 * caller, because LogError and LogException only format strings.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Customers;
using Nop.Services.Logging;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCore.Services;
using Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;
using System.Linq;
using System.Diagnostics;
using Nop.Core.Domain.Catalog;
using Microsoft.Data.SqlClient;
using Fendalia.Plugin.Misc.S5SynchroCategories.Services.Helpers;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Nop.Data;
using Nop.Services.Catalog;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Primitives;
using Nop.Services.Media;
using Nop.Services.Seo;
using Nop.Core.Domain.Seo;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Services;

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
        ILogger nopLogger)
    {
        _createApiRequest = createApiRequest;
        _inserter = inserter;
        _updator = updator;
        _deletor = deletor;
        _nopLogger = nopLogger;
    }

    public async Task<bool> Execute(IEnumerable<CategoryDTO> segmentDTOlist)
    {
        // An empty list is rejected here, which matters because the delete step treats every
        // stored extender whose ID is absent from the list as removable.
        if (segmentDTOlist == null || !segmentDTOlist.Any())
        {
            return await LogErrorAsync("List is null or empty.");
        }

        try
        {
            // Runs synchronously inside this async method, and any exception from the three
            // processors surfaces in the catch below.
            var result = ProcessSegments(segmentDTOlist);
            await _nopLogger.InformationAsync($"S5SynchroCategories: Synchronization completed. {result}");
            return true;
        }
        catch (Exception ex)
        {
            await _nopLogger.ErrorAsync($"S5SynchroCategories: {ex}");
            return false;
        }
    }

    public string Execute(string endpointName)
    {
        if (string.IsNullOrWhiteSpace(endpointName))
        {
            // Only builds the message; the caller receives it as the return value and nothing
            // reaches the logger.
            return LogError("Endpoint name cannot be null or empty.");
        }

        try
        {
            var response = _createApiRequest.CallApi<List<CategoryDTO>>(endpointName, null);

            // A null response, null DataObjects or an empty list yields an error string.
            return response?.DataObjects == null || !response.DataObjects.Any()
                ? LogError("The API response or its data is null.")
                : ProcessSegments(response.DataObjects);
        }
        catch (Exception ex)
        {
            // The exception's full ToString, including its stack trace, goes into the returned
            // text.
            return LogException("Error during segment synchronization", ex);
        }
    }

    private string ProcessSegments(IEnumerable<CategoryDTO> segments)
    {
        var stopwatch = Stopwatch.StartNew();

        // Each step is blocked on before the next starts, so update, insert and delete never
        // overlap on the shared scoped services. GetAwaiter().GetResult() rethrows the original
        // exception rather than wrapping it in an AggregateException.
        var updateTask = _updator.UpdateSegments(segments);
        updateTask.GetAwaiter().GetResult();
        var insertTask = _inserter.InsertSegments(segments);
        insertTask.GetAwaiter().GetResult();

        var deleteTask = _deletor.DeleteSegmentsAsync(segments);
        deleteTask.GetAwaiter().GetResult();
        
        stopwatch.Stop();

        // Count() enumerates the sequence again. The list is walked by each processor and here, so
        // a lazily built sequence is produced several times. DateTime.Now is local server time.
        string result = $"Processed {segments.Count()} segments. Time taken: {stopwatch.Elapsed} Datetime: {DateTime.Now:yyyy-MM-dd HH:mm:ss}.";
        // A verbatim interpolated string keeps the leading newline and indentation spaces in the
        // output. For example, the text starts with a blank line followed by padded "Processed 3
        // segments..." and the three processor reports.
        var resPotential = $@"
                {result}
                
                Update result: {updateTask.Result}
                Insert result: {insertTask.Result}
                Delete result: {deleteTask.Result}";

        return resPotential;
    }

    private string LogError(string message)
        => $"S5SynchroCategories: {message}. Datetime {DateTime.Now}";

    private async Task<bool> LogErrorAsync(string message)
    {
        await _nopLogger.ErrorAsync($"S5SynchroCategories: {message}. Datetime {DateTime.Now}");
        return false;
    }

    private string LogException(string context, Exception ex)
        => $"S5SynchroCategories: {context}: {ex}. Datetime {DateTime.Now}";

}
