/*
 * Maps the CategoryExtender entity to the custom table name defined in
 * S5SynchroCategoriesDefaults, with no column renames; each property access builds a new
 * dictionary.
 */
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Data;

/// <summary>
/// Represents the data object name compatibility
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    public Dictionary<Type, string> TableNames => new()
        {
            { typeof(CategoryExtender), S5SynchroCategoriesDefaults.CategoryExtenderCustomName },
        };

    public Dictionary<(Type, string), string> ColumnName => new();
}
