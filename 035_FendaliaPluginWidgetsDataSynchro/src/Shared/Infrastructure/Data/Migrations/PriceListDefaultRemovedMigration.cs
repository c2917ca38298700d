/*
 * Removes the IsDefault column from the price list table on Up and adds it back on Down, taking
 * the table name from the PriceList name mapping. Up skips the delete when the table or the column
 * is absent, so a second run changes nothing.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Data;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Nop.Core.Domain.Seo;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Data.Migrations;

[NopMigration("2026-03-10 18:00:00", "Fendalia.Plugins.Widgets.Synchronization PriceList udpate schema", MigrationProcessType.Update)]

public class PriceListDefaultRemovedMigration : Migration
{
    private string columnName = "IsDefault";

    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(PriceList));
        if (Schema.Table(tableName).Exists())
        {
            if (Schema.Table(tableName).Column(columnName).Exists())
            {
                Delete.Column(columnName).FromTable(tableName);
            }
        }
    }

    public override void Down()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(PriceList));
        if (Schema.Table(tableName).Exists())
        {
            Alter.Table(tableName).AddColumn(columnName).AsBoolean().NotNullable().WithDefaultValue(false);
        }
    }

}
