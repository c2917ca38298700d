/*
 * Gives the plugin's two entity types custom table names from S5SynchroProductDefaults through
 * INameCompatibility, which NameCompatibilityManager reads when the migrations resolve table
 * names. No column is renamed.
 */
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// The expression body builds a new dictionary on every read.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(ProductExtender), S5SynchroProductDefaults.ProductExtenderCustomName },
        { typeof(ProductAttributeValueUnitBaseAmount), S5SynchroProductDefaults.ProductAttributeValueUnitBaseAmountCustomName }
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
