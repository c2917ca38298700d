/*
 * Configures table creation for SalesRepresentative records through nopCommerce's
 * FluentMigrator-based entity builder.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Data.Mappings;

public class OzCustomerEntityBuilder : NopEntityBuilder<SalesRepresentative>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // NotNullable matches the non-nullable int property, so every stored row carries a
        // customer ID.
        table.WithColumn(nameof(SalesRepresentative.CustomerId)).AsInt32().NotNullable();
    }
}
