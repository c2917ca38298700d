/*
 * Contract returning a set of locked ids for the given ids, table name and two column names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Shared;

public interface IEshopManagerExternalErpEditabilityService
{
    Task<HashSet<int>> LoadLockedIdsAsync(
        string tableName,
        string mappingIdColumnName,
        string externalErpIdColumnName,
        IList<int> nopIds);
}
