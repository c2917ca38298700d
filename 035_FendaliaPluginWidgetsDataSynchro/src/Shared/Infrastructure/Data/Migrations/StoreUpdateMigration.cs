using FluentMigrator;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Data.Migrations;

/// <summary>
/// An update migration, so it runs only on installs that already exist; the Exists checks let it
/// run cleanly against databases where the base schema already created the table.
/// </summary>
[NopMigration("2026-03-05 10:00:00", "Fendalia.Plugins.Widgets.Synchronization Store udpate schema", MigrationProcessType.Update)]
public class StoreUpdateMigration : Migration
{
    /// <summary>
    /// Collect the down migration expressions
    /// </summary>
    public override void Down()
    {
        // The store table is left to the base schema migration, whose reversal drops it after
        // this one.
    }

    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        // Creating the table only when it is missing keeps Up repeatable on databases where the
        // install migration already built it.
        var storeTableName = NameCompatibilityManager.GetTableName(typeof(StoreExtender));
        if (!Schema.Table(storeTableName).Exists())
        {
            //create new store table
            Create.TableFor<StoreExtender>();
        }
    }
}
