/*
 * Defines the CategoryExtender table, which pairs NOPCCategoryID with CategoryCode and
 * ExternalERPID.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Infrastructure.Data
{
    public class SegmentExtenderBuilder : NopEntityBuilder<CategoryExtender>
    {
        #region Methods

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // All three columns are required, and both strings are capped at 50 characters, so a
            // longer code or id cannot be stored.
            table
                .WithColumn(nameof(CategoryExtender.NOPCCategoryID)).AsInt32().NotNullable()
                .WithColumn(nameof(CategoryExtender.CategoryCode)).AsString(50).NotNullable()
                .WithColumn(nameof(CategoryExtender.ExternalERPID)).AsString(50).NotNullable();
        }

        #endregion
    }
}
