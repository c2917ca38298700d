using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using static System.Data.Rule;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Data.Mapping.Builders;

/// <summary>
/// Represents a segment extender entity builder
/// </summary>
public class SegmentExtenderBuilder : NopEntityBuilder<CategoryExtender>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Cascade means deleting or re-keying a category also deletes or updates its extender row,
        // so extenders never point to missing categories.
        table
            .WithColumn(nameof(CategoryExtender.NOPCCategoryID)).AsInt32().NotNullable().ForeignKey("Category", nameof(Category.Id)).OnDeleteOrUpdate(Cascade);
    }

    #endregion
}
