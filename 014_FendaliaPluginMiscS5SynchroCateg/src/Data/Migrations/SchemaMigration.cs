/*
 * Installation migration that creates the CategoryExtender table from its entity mapping. Being an
 * AutoReversingMigration, its Down step (dropping the table) is derived by FluentMigrator.
 */
using FluentMigrator;
using Fendalia.Plugin.Misc.S5SynchroCategories.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Data.Migrations;

[NopMigration("2025-05-30 15:15:00", "Misc.SynchroSegmentJob base schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        Create.TableFor<CategoryExtender>();
    }
}
