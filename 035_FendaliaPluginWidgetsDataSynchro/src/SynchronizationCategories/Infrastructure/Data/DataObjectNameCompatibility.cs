/*
 * Tells nopCommerce's data mapping to store CategoryExtender under the custom table name from
 * DataSynchronizationDefaults instead of the default name. No columns are renamed.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Infrastructure.Data
{
    public sealed class DataObjectNameCompatibility: INameCompatibility
    {
        /// <summary>
        /// A new dictionary is built on each read.
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            {typeof(CategoryExtender), DataSynchronizationDefaults.CategoryExtenderCustomName}
        };
        /// <summary>
        /// Empty, so all columns keep their property names.
        /// </summary>
        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
