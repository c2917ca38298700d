/*
 * Maps the StoreExtender entity to the custom table name in DataSynchronizationDefaults and
 * renames no columns; both properties build a new dictionary on every read.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Infrastructure.Data
{
    public class DataObjectNameCompatibility : INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            {typeof(StoreExtender), DataSynchronizationDefaults.StoreExtenderCustomName},
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
