using FluentMigrator;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Data.Migrations;

[NopMigration("2025-09-26 09:00:00", "Misc.SynchroSegmentJob base schema", MigrationProcessType.Update)]
public class SchemaMigrationTableRanem : Migration
{
    public override void Down()
    {
        // we do nothing here
    }

    public override void Up()
    {
        var newTableName = NameCompatibilityManager.GetTableName(typeof(CategoryExtender));

        // Renames only when the old table exists and the new one does not, so fresh installs and
        // repeated runs skip it; Down leaves the table unchanged.
        if (Schema.Table("CategoryExtender").Exists() && !Schema.Table(newTableName).Exists())
        {
            Rename.Table("CategoryExtender").To(newTableName);
        }
    }
}
