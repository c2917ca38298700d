/*
 * Adds a nullable datetime2 column recording when the carrier shipment was created to the shipment
 * table, and drops it on rollback. Each direction checks for the column first, so a repeated run
 * does nothing.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations;

/// <summary>
/// Adds CarrierShipmentCreatedOnUtc column to DPDShipment table.
/// </summary>
[NopMigration("2026-03-13 15:30:00", "Shipping.DPD: added CarrierShipmentCreatedOnUtc", MigrationProcessType.Update)]
public class AddCarrierShipmentCreatedOnUtcToDPDShipment : Migration
{
    public override void Up()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;
        var columnName = "CarrierShipmentCreatedOnUtc";

        if (!Schema.Table(tableName).Column(columnName).Exists())
        {
            // Nullable, so existing rows keep no creation time and need no default.
            Alter.Table(tableName)
                .AddColumn(columnName)
                .AsDateTime2()
                .Nullable();
        }
    }

    public override void Down()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;
        var columnName = "CarrierShipmentCreatedOnUtc";

        if (Schema.Table(tableName).Column(columnName).Exists())
        {
            // Rollback discards every stored creation time.
            Delete.Column(columnName).FromTable(tableName);
        }
    }
}
