/*
 * Configures the CustomerOzMapping table for nopCommerce's FluentMigrator-based schema creation,
 * declaring CustomerID as a non-null 32-bit integer column; OzCustomerID gets no explicit setting
 * in MapEntity.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Data;

public class CustomerOzMappingBuilder : NopEntityBuilder<CustomerOzMapping>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(CustomerOzMapping.CustomerID)).AsInt32().NotNullable();
    }

    #endregion
}
