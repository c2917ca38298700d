/*
 * Creates the plugin's single table for SynchronizationTask when the plugin is installed. Because
 * this is an auto-reversing migration, its Up step is also undone automatically. The builder adds
 * nothing, so columns use the default mapping.
 */
using FluentMigrator;
using Fendalia.Plugin.Misc.SynchroScheduledTask.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Data;
[NopMigration("2025-02-18 15:20:00", "Misc.ScheduledTaskPlugin base schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        //create the table
        Create.TableFor<SynchronizationTask>();
    }
}

public class SynchronizationTaskBuilder : NopEntityBuilder<SynchronizationTask>
{
    public override void MapEntity(FluentMigrator.Builders.Create.Table.CreateTableExpressionBuilder table)
    {

    }
}
