/*
 * Declares the table schema for CustomerExtender through nopCommerce's entity builder, setting
 * options for only two of its columns.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Data;

public class CustomerExtenderBuilder : NopEntityBuilder<CustomerExtender>
{
    #region Methods

    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Both columns are required, and ExternalID is limited to 50 characters; the other
        // properties get no explicit column settings here.
        table
            .WithColumn(nameof(CustomerExtender.NOPCCustomerID)).AsInt32().NotNullable()
            .WithColumn(nameof(CustomerExtender.ExternalID)).AsString(50).NotNullable();
    }

    #endregion
}
