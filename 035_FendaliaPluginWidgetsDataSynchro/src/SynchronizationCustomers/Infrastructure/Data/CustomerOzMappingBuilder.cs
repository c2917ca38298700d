/*
 * Defines the database table for the customer-to-OZ mapping entity. It customizes only the
 * CustomerID column, which is created as a non-nullable 32-bit integer.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Data
{
    public class CustomerOzMappingBuilder : NopEntityBuilder<CustomerOzMapping>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(CustomerOzMapping.CustomerID))
                .AsInt32()
                .NotNullable();
        }
    }
}
