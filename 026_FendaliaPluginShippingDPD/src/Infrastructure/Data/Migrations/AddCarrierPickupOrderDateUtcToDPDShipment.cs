/*
 * Adds a nullable datetime2 column for the carrier pickup order time to the shipment table, and
 * drops it on rollback. Both directions first check whether the column exists, so a repeated run
 * does nothing.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations;

/// <summary>
/// Adds CarrierPickupOrderDateUtc column to DPDShipment table.
/// </summary>
[NopMigration("2026-02-06 16:30:00", "Shipping.DPD: added CarrierPickupOrderDateUtc to DPDShipment", MigrationProcessType.Update)]
public class AddCarrierPickupOrderDateUtcToDPDShipment : Migration
{
    public override void Up()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;
        var columnName = "CarrierPickupOrderDateUtc";

        if (!Schema.Table(tableName).Column(columnName).Exists())
        {
            // Nullable with no default, so existing shipments simply hold no pickup order time.
            Alter.Table(tableName)
                .AddColumn(columnName)
                .AsDateTime2()
                .Nullable();
        }
    }

    public override void Down()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;
        var columnName = "CarrierPickupOrderDateUtc";

        if (Schema.Table(tableName).Column(columnName).Exists())
        {
            // Rollback loses every stored pickup order time.
            Delete.Column(columnName).FromTable(tableName);
        }
    }
}
