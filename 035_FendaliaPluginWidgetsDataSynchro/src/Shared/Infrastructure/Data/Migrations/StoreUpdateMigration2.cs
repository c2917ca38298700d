/*
 * Update migration that adds five nullable text columns of up to 150 characters to the store
 * extender table and drops them on rollback. Every add and every delete is guarded by an existence
 * check. Running either direction against a table that already has, or already lacks, some of the
 * columns touches only the rest.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Data.Migrations;

[NopMigration("2026-03-24 16:00:00", "Fendalia.Plugins.Widgets.Synchronization Store udpate schema 2", MigrationProcessType.Update)]
public class StoreUpdateMigration2 : Migration
{
    /// <summary>
    /// Collect the down migration expressions
    /// </summary>
    public override void Down()
    {
        // The table name is resolved through the mapping layer, as in the other migrations, so
        // Down and Up act on the same table.
        var storeTableName = NameCompatibilityManager.GetTableName(typeof(StoreExtender));

        // Each column is checked separately, so a table missing some of these columns still loses
        // the others without an error.
        if (Schema.Table(storeTableName).Column("ExternalName").Exists())
        {
            Delete.Column("ExternalName")
                .FromTable(storeTableName);
        }
        if (Schema.Table(storeTableName).Column("DefaultPriceListName").Exists())
        {
            Delete.Column("DefaultPriceListName")
                .FromTable(storeTableName);
        }
        if (Schema.Table(storeTableName).Column("DefaultStoreName").Exists())
        {
            Delete.Column("DefaultStoreName")
                .FromTable(storeTableName);
        }
        if (Schema.Table(storeTableName).Column("DefaultPaymentName").Exists())
        {
            Delete.Column("DefaultPaymentName")
                .FromTable(storeTableName);
        }
        if (Schema.Table(storeTableName).Column("DefaultShippmentName").Exists())
        {
            Delete.Column("DefaultShippmentName")
                .FromTable(storeTableName);
        }
    }

    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        var storeTableName = NameCompatibilityManager.GetTableName(typeof(StoreExtender));
        // When the table does not exist, Up adds nothing and no table is created here. In that
        // case the columns come only from a migration that creates the table.
        if (Schema.Table(storeTableName).Exists())
        {
            // The columns are nullable, so existing store rows need no default value when a column
            // is added.
            if (!Schema.Table(storeTableName).Column("ExternalName").Exists())
            {
                Alter.Table(storeTableName)
                .AddColumn("ExternalName").AsString(150).Nullable();
            }
            if (!Schema.Table(storeTableName).Column("DefaultPriceListName").Exists())
            {
                Alter.Table(storeTableName)
                .AddColumn("DefaultPriceListName").AsString(150).Nullable();
            }
            if (!Schema.Table(storeTableName).Column("DefaultStoreName").Exists())
            {
                Alter.Table(storeTableName)
                .AddColumn("DefaultStoreName").AsString(150).Nullable();
            }
            if (!Schema.Table(storeTableName).Column("DefaultPaymentName").Exists())
            {
                Alter.Table(storeTableName)
                .AddColumn("DefaultPaymentName").AsString(150).Nullable();
            }
            // The column name is used exactly as written, and Down removes it under the same
            // spelling.
            if (!Schema.Table(storeTableName).Column("DefaultShippmentName").Exists())
            {
                Alter.Table(storeTableName)
                .AddColumn("DefaultShippmentName").AsString(150).Nullable();
            }
        }
    }
}
