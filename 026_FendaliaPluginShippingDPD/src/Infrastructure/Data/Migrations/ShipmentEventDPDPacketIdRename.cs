/*
 * Renames the event table's DPDShipmentId column to CarrierShipmentId on Up, and back again on
 * Down.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations;

/// <summary>
/// Renames DPDShipmentId to CarrierShipmentId in DPDShipmentEvent table.
/// </summary>
[NopMigration("2025-12-18 15:40:00", "Shipping.DPD: rename DPDPacketId to CarrierShipmentId in DPDShipmentEvent", MigrationProcessType.Update)]
public class ShipmentEventDPDPacketIdRename : Migration
{
    private const string _oldColumnName = "DPDShipmentId";
    private const string _newColumnName = "CarrierShipmentId";

    public override void Up()
    {
        var tableName = DPDDefaults.DPDShipmentEventCustomName;

        // Renames only when the old column exists and the new one does not, so a rerun, or a table
        // created with the new name, stays as it is.
        if (Schema.Table(tableName).Column(_oldColumnName).Exists()
            && !Schema.Table(tableName).Column(_newColumnName).Exists())
        {
            Rename.Column(_oldColumnName).OnTable(tableName).To(_newColumnName);
        }
    }

    public override void Down()
    {
        var tableName = DPDDefaults.DPDShipmentEventCustomName;

        if (Schema.Table(tableName).Column(_newColumnName).Exists()
            && !Schema.Table(tableName).Column(_oldColumnName).Exists())
        {
            // Down uses the mirrored guard, so it never renames onto a column that already exists.
            Rename.Column(_newColumnName).OnTable(tableName).To(_oldColumnName);
        }
    }
}
