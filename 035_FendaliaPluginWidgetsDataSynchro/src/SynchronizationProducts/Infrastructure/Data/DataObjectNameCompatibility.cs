/*
 * Maps the two plugin entities to custom table names taken from DataSynchronizationDefaults, and
 * leaves every column name unchanged.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Infrastructure.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Each read builds a new dictionary, so changing a returned instance doesn't alter the
    /// mapping.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(ProductExtender), DataSynchronizationDefaults.ProductExtenderCustomName },
        { typeof(ProductAttributeValueUnitBaseAmount), DataSynchronizationDefaults.ProductAttributeValueUnitBaseAmountCustomName },
    };

    /// <summary>
    /// Empty, so all columns keep their default names.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
