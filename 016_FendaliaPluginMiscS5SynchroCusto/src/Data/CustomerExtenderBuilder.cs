/*
 * Gives three CustomerExtender columns explicit types: NOPCCustomerID as a non-null int, and
 * ExternalERPID (100 chars) and Code (50 chars) as non-null strings.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Nop.Data.Migrations;
using Nop.Data.Extensions;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Data;

public class CustomerExtenderBuilder : NopEntityBuilder<CustomerExtender>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(CustomerExtender.NOPCCustomerID)).AsInt32().NotNullable()
            .WithColumn(nameof(CustomerExtender.ExternalERPID)).AsString(100).NotNullable()
            .WithColumn(nameof(CustomerExtender.Code)).AsString(50).NotNullable()
            ;
    }
}
