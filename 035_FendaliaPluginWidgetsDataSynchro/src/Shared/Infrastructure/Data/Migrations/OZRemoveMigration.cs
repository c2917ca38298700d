/*
 * Drops the customer-to-OZ mapping table and the IsOZ flag column from the customer extender table
 * when run up, and recreates both when run down. Every schema change sits behind an existence
 * check, so either direction can run against a database already in the target state without error.
 * Down restores only the structure, so the mapping table comes back empty.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain;

using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Data.Migrations;

// ReSharper disable once InconsistentNaming
[NopMigration("2026-03-25 17:00:00", "Fendalia.Plugins.Widgets.Synchronization OZ Cols removed", MigrationProcessType.Update)]
public class OZRemoveMigration : Migration
{
    private const string ISOZCOLUMNNAME = "IsOZ";
    private const string CUSTOMEROZMAPPINGTABLENAME = "FENDALIA_CustomerOzMapping";

    public override void Down()
    {
        if (!Schema.Table(CUSTOMEROZMAPPINGTABLENAME).Exists())
        {
            Create.Table(CUSTOMEROZMAPPINGTABLENAME)
                .WithColumn("Id").AsInt32().PrimaryKey().Identity()
                .WithColumn("CustomerID").AsInt32().NotNullable()
                .WithColumn("OzCustomerID").AsInt32().NotNullable();

        }
        // The extender table name comes from the name mapping for CustomerExtender rather than a
        // literal, so it matches the name the data layer uses.
        var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));
        if (Schema.Table(tableName).Exists() && !Schema.Table(tableName).Column(ISOZCOLUMNNAME).Exists())
        {
            // The restored column is non-nullable with a default of false, so existing rows get false.
            Alter.Table(tableName).AddColumn(ISOZCOLUMNNAME).AsBoolean().NotNullable().WithDefaultValue(false);
        }

    }

    public override void Up()
    {

        if (Schema.Table(CUSTOMEROZMAPPINGTABLENAME).Exists())
        {
            Delete.Table(CUSTOMEROZMAPPINGTABLENAME);
        }

        var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));
        // The column test is reached only when the table exists, because && short-circuits on the
        // first false.
        if (Schema.Table(tableName).Exists() && Schema.Table(tableName).Column(ISOZCOLUMNNAME).Exists())
        {
            Delete.Column(ISOZCOLUMNNAME).FromTable(tableName);
        }


    }

}
