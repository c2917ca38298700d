/*
 * Adds a string column of at most 64 characters for the carrier pickup order id to the shipment
 * table, and drops it on rollback. Each step is guarded by an existence check, so a rerun leaves
 * the table as it is.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations;

/// <summary>
/// Adds CarrierPickupOrderId column to DPDShipment table.
/// </summary>
[NopMigration("2025-12-18 15:00:00", "Shipping.DPD: added CarrierPickupOrderId to DPDShipment", MigrationProcessType.Update)]
public class AddCarrierPickupOrderIdToDPDShipment : Migration
{
    public override void Up()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;

        if (!Schema.Table(tableName).Column("CarrierPickupOrderId").Exists())
        {
            // Non-null with an empty-string default, so existing shipments read as having no
            // pickup order instead of null.
            Alter.Table(tableName)
                .AddColumn("CarrierPickupOrderId")
                .AsString(64)
                .NotNullable()
                .WithDefaultValue(string.Empty);
        }
    }

    public override void Down()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;

        if (Schema.Table(tableName).Column("CarrierPickupOrderId").Exists())
        {
            Delete.Column("CarrierPickupOrderId").FromTable(tableName);
        }
    }
}
