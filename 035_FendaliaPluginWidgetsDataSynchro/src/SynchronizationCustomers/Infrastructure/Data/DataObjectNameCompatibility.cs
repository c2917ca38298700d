/*
 * Gives nopCommerce's name-compatibility mapping a custom table name for CustomerExtender; no
 * column names are remapped.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    #region Properties

    /// <summary>
    /// Each read of this property builds a new dictionary, so changes made to a returned instance
    /// are not kept.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(CustomerExtender), DataSynchronizationDefaults.CustomerExtenderCustomName },
    };

    public Dictionary<(Type, string), string> ColumnName => new()
    {
    };

    #endregion
}
