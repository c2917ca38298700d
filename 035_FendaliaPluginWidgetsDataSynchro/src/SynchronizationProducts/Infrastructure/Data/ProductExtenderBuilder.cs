/*
 * Defines the ProductExtender table, where both columns are required.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Infrastructure.Data;

public class ProductExtenderBuilder : NopEntityBuilder<ProductExtender>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // ExternalID holds at most 50 characters, and a null ExternalID cannot be saved.
        table.WithColumn(nameof(ProductExtender.NOPCProductID)).AsInt32().NotNullable()
            .WithColumn(nameof(ProductExtender.ExternalID)).AsString(50).NotNullable();
    }
}
