/*
 * Finds which entity ids in a given mapping table have a non-blank external ERP id, so callers can
 * treat those entities as locked. The table name is first checked through INFORMATION_SCHEMA. The
 * identifiers are then validated and written into a SQL Server query, and the ids are inlined as a
 * comma-separated list. Null or empty input, a missing table, no positive ids and any exception
 * all produce an empty set, and exceptions are logged first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LinqToDB.Data;
using Nop.Data;
using Nop.Services.Logging;
using Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Shared;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Implementations.Shared;

public class EshopManagerExternalErpEditabilityService : IEshopManagerExternalErpEditabilityService
{
    private readonly INopDataProvider _dataProvider;
    private readonly ILogger _logger;

    public EshopManagerExternalErpEditabilityService(INopDataProvider dataProvider,
        ILogger logger)
    {
        _dataProvider = dataProvider;
        _logger = logger;
    }

    public async Task<HashSet<int>> LoadLockedIdsAsync(string tableName,
        string mappingIdColumnName,
        string externalErpIdColumnName,
        IList<int> nopIds)
    {
        var locked = new HashSet<int>();

        if (nopIds == null || nopIds.Count == 0)
            return locked;

        try
        {
            if (!await TableExistsAsync(tableName))
                return locked;

            var safeTableName = SqlName(tableName);
            var safeMappingIdColumnName = SqlName(mappingIdColumnName);
            var safeExternalErpIdColumnName = SqlName(externalErpIdColumnName);

            // Only positive, distinct ids go into the IN list. For example, [4, 0, 4, 9] becomes
            // "4,9".
            var ids = nopIds
                .Where(id => id > 0)
                .Distinct()
                .ToList();

            if (ids.Count == 0)
                return locked;

            var idList = string.Join(",", ids);

            // CONVERT plus LTRIM/RTRIM treats a value made only of spaces like NULL, so such rows
            // are not locked. The column is read back under the alias Id to fill IdRow.
            var sql = $@"
      SELECT [{safeMappingIdColumnName}] AS Id
      FROM [{safeTableName}]
      WHERE [{safeMappingIdColumnName}] IN ({idList})
        AND [{safeExternalErpIdColumnName}] IS NOT NULL
        AND LTRIM(RTRIM(CONVERT(NVARCHAR(4000), [{safeExternalErpIdColumnName}]))) <> ''
    ";

            var rows = await _dataProvider.QueryAsync<IdRow>(sql);

            foreach (var row in rows)
                locked.Add(row.Id);

            return locked;
        }
        catch (Exception ex)
        {
            _logger?.Error(
                $"{"EshopManager"}: Failed to load ERP editability flags. " +
                $"Table={tableName}, IdCol={mappingIdColumnName}, ErpCol={externalErpIdColumnName}",
                ex);

            return new HashSet<int>();
        }
    }

    private async Task<bool> TableExistsAsync(string tableName)
    {
        try
        {
            // The table name is passed as a parameter here, unlike the main query, which can only
            // interpolate identifiers.
            var result = await _dataProvider.QueryAsync<int>(
                @"
      SELECT 1
      FROM INFORMATION_SCHEMA.TABLES
      WHERE TABLE_NAME = @TableName",
                new DataParameter("@TableName", tableName));

            return result.Any();
        }
        catch
        {
            // Any query failure counts as "table not found", so LoadLockedIdsAsync returns an
            // empty set without logging.
            return false;
        }
    }

    private static string SqlName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("SQL identifier is empty.");

        // Each dot-separated part may contain only letters, digits or underscores. Otherwise an
        // ArgumentException is thrown, which LoadLockedIdsAsync catches and logs.
        var parts = name.Split('.', StringSplitOptions.RemoveEmptyEntries);

        foreach (var part in parts)
        {
            foreach (var ch in part)
            {
                if (!char.IsLetterOrDigit(ch) && ch != '_')
                    throw new ArgumentException($"Invalid SQL identifier: {name}");
            }
        }

        return name.Replace("[", "").Replace("]", "");
    }

    /// <summary>
    /// Row shape for the query result, bound through the Id alias.
    /// </summary>
    private sealed class IdRow
    {
        public int Id { get; set; }
    }
}
