/*
 * Describes the columns of the SalesRepresentativeCustomerMapping table when it is created:
 * CustomerId is the owner and TargetCustomerId is the customer that owner may switch to, both
 * required 32-bit integers.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Nop.Data;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Data.Mappings;

public class OzCustomerAccessEntityBuilder : NopEntityBuilder<SalesRepresentativeCustomerMapping>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(SalesRepresentativeCustomerMapping.CustomerId)).AsInt32().NotNullable()
            .WithColumn(nameof(SalesRepresentativeCustomerMapping.TargetCustomerId)).AsInt32().NotNullable();
    }
}
