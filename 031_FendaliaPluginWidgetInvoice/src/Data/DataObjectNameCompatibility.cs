using Fendalia.Plugin;
using Fendalia.Plugin.Widget.Invoice.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widget.Invoice.Data;

/// <summary>
/// Represents plugin name compatibility within the data access layer.
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    #region Properties

    /// <summary>
    /// Gets mapping between original entity names and their table names in the database.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        {
            typeof(InvoiceEntity),
            InvoiceDefaults.InvoiceCustomName
        },
        {
            typeof(InvoiceItemEntity),
            InvoiceDefaults.InvoiceItemCustomName
        },
    };

    /// <summary>
    /// Gets mapping between original entity properties and their column names in the database.
    /// </summary>
    public Dictionary<(Type type, string propertyName), string> ColumnName => new();

    #endregion
}
