/*
 * Tells nopCommerce's data mapping to store OrderExtender under the table name in
 * DataSynchronizationDefaults.OrderExtenderCustomName and renames no column. Both properties build
 * a new dictionary on every read.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Infrastructure.Data
{
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new()
        {
            {  typeof(OrderExtender), DataSynchronizationDefaults.OrderExtenderCustomName }
        };

        public Dictionary<(Type, string), string> ColumnName => new()
        {
        };
    }
}
