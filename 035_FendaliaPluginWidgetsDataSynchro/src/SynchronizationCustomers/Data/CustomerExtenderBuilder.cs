using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Data;

/// <summary>
/// Represents a customer extender entity builder
/// </summary>
public class CustomerExtenderBuilder : NopEntityBuilder<CustomerExtender>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Only these two columns are configured explicitly; ExternalID is limited to 50
        // characters, so longer external IDs will not fit.
        table
            .WithColumn(nameof(CustomerExtender.NOPCCustomerID)).AsInt32().NotNullable()
            .WithColumn(nameof(CustomerExtender.ExternalID)).AsString(50).NotNullable();
    }

    #endregion
}
