/*
 * Update migration that turns the ExternalERPID column of the extender table from a GUID into an
 * 80-character string, and back on Down. The table name is resolved through the name-compatibility
 * mapping, and the later timestamp orders it after the table rename.
 */
using FluentMigrator;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Data.Migrations;

[NopMigration("2025-09-26 10:00:00", "Misc.SynchroSegmentJob base schema", MigrationProcessType.Update)]
public class SchemaMigrationColRetype : Migration
{
    public override void Down()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(CategoryExtender));

        Alter.Column("ExternalERPID").OnTable(tableName)
            .AsGuid()
            .NotNullable();
    }

    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(CategoryExtender));

        Alter.Column("ExternalERPID").OnTable(tableName)
            .AsString(80)
            .NotNullable();
    }
}
