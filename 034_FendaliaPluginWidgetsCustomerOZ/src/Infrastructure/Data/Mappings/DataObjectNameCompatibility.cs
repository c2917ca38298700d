/*
 * Maps each plugin entity type to its custom table name from CustomerOZDefaults for the data
 * layer; ColumnName is empty, so no column is renamed.
 */
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Data.Mappings;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Mappings from entity types to table names.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        {typeof(SalesRepresentative), CustomerOZDefaults.SalesRepresentativeCustomName},
        {typeof(SalesRepresentativeCustomerMapping), CustomerOZDefaults.SalesRepresentativeCustomerMappingCustomName},
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
