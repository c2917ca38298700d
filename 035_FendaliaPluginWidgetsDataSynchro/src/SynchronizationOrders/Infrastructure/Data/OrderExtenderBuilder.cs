/*
 * Defines the table columns for OrderExtender when its table is created.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Infrastructure.Data
{
    public class OrderExtenderBuilder : NopEntityBuilder<OrderExtender>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Both columns are non-null, and an ExternalID longer than 50 characters won't fit the
            // column.
            table.WithColumn(nameof(OrderExtender.NOPCOrderID)).AsInt32().NotNullable()
                .WithColumn(nameof(OrderExtender.ExternalID)).AsString(50).NotNullable();
        }
    }
}
