/*
 * Update migration that renames a table still called CustomerExtender to its mapped custom name,
 * then sets Code to 80 characters. Down sets Code to 100 but does not rename the table back.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Nop.Data;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Data;

[NopMigration("2025-09-26 14:00:00", "Misc.SynchroCustomerJob Update schema", MigrationProcessType.Update)]
public class SchemaMigrationEntityRedefine : Migration
{
    public override void Down()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));
        Alter.Column(nameof(CustomerExtender.Code)).OnTable(tableName).AsString(100);
    }

    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));
        // The rename runs only when the old-named table exists and the custom name is still free.
        if (Schema.Table("CustomerExtender").Exists())
            if (!Schema.Table(tableName).Exists())
                Rename.Table("CustomerExtender").To(tableName);
        
        Alter.Column(nameof(CustomerExtender.Code)).OnTable(tableName).AsString(80);
    }
}
