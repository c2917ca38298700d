/*
 * Removes every store-mapping row whose entity name equals the given value. It queries the mapping
 * table for matches, loads them into a list and hands that list to the repository in one delete
 * call.
 */
using System.Threading.Tasks;
using Nop.Data;
using Nop.Core;
using System.Linq;
using Nop.Core.Domain.Stores;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Interfaces;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Services.Implementations
{
    public class StoreMappingDelete:IStoreMappingDelete
    {
        private readonly IRepository<StoreMapping> _repositoryStoreMapping;
        public StoreMappingDelete(IRepository<StoreMapping> repositoryStoreMapping)
        {
            _repositoryStoreMapping = repositoryStoreMapping;
        }
        public async Task BulkDeleteStoreMappingsByEntityName(string entityName)
        {
            // ToList runs the query immediately, so the delete receives a fixed set of rows rather
            // than a deferred query.
            var mappings = (from sm in _repositoryStoreMapping.Table
                            where sm.EntityName == entityName
                            select sm).ToList();

            // Use the repository's bulk delete method
            await _repositoryStoreMapping.DeleteAsync(mappings);
        }
    }
}
