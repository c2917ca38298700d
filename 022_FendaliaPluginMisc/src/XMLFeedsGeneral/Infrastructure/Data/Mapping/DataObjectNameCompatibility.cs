using Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;
using Nop.Data;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Data.Mapping;

/// <summary>
/// Represents a name compatibility
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Gets the dictionary of compatible table names
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(XMLFeed), XMLFeedsDefaults.PluginTemplateProductCustomName }
    };

    /// <summary>
    /// Gets the dictionary of compatible column names
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
