/*
 * Tells nopCommerce's data layer to store CustomerExtender and CustomerOzMapping under custom
 * table names from DataSynchronizationDefaults, with no column renames.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Data
{
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// A new dictionary is built on each read, so edits made to a returned one are not kept.
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            {typeof(CustomerExtender), DataSynchronizationDefaults.CustomerExtenderCustomName},
            {typeof(CustomerOzMapping), DataSynchronizationDefaults.CustomerOzMappingCustomName}
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
