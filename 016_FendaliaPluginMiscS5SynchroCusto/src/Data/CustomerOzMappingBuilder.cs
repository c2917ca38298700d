/*
 * Declares CustomerOzMapping.CustomerID a non-null foreign key to Customer.Id with cascade on
 * delete and update, so removing or re-keying a customer carries over to its mapping rows.
 */
using FluentMigrator.Builders.Create.Table;
using System.Data;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Nop.Data.Migrations;
using Nop.Data.Extensions;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Data;

public class CustomerOzMappingBuilder : NopEntityBuilder<CustomerOzMapping>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
         .WithColumn(nameof(CustomerOzMapping.CustomerID)).AsInt32().NotNullable().ForeignKey("Customer", "Id").OnDeleteOrUpdate(Rule.Cascade)
            ;
    }
}
