/*
 * Installation migration that creates both plugin tables from their entity builders and indexes
 * CustomerExtender.ExternalERPID, non-clustered and ascending; Down is derived by reversing these
 * steps.
 */
using System;
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Nop.Data;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Data;

[NopMigration("2025-02-18 15:00:00", "Misc.SynchroCustomerJob base schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    public override void Up()
    {
        Create.TableFor<CustomerExtender>();
        Create.TableFor<CustomerOzMapping>();

        // The index must target the custom table name from the name-compatibility mapping, since
        // that is the name the table is created under.
        var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));
        Create.Index("IX_CustomerExtender_MS5ID").OnTable(tableName)
            .OnColumn(nameof(CustomerExtender.ExternalERPID)).Ascending()
            .WithOptions().NonClustered();
    }
}
