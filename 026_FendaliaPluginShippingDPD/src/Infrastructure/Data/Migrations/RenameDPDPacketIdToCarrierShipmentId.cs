/*
 * Renames the shipment table's DPDPacketId column to CarrierShipmentId on Up, and back again on
 * Down, each time only when the rename cannot collide with an existing column.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations;

/// <summary>
/// Renames DPDPacketId column to CarrierShipmentId in DPDShipment table.
/// </summary>
[NopMigration("2025-12-15 12:00:00", "Shipping.DPD: rename DPDPacketId to CarrierShipmentId in DPDShipment", MigrationProcessType.Update)]
public class RenameDPDPacketIdToCarrierShipmentId : Migration
{
    private const string _oldColumnName = "DPDPacketId";
    private const string _newColumnName = "CarrierShipmentId";

    public override void Up()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;

        // The rename runs only when the old column exists and the new one does not, so a rerun, a
        // table already using the new name, or a table holding both columns is left untouched.
        if (Schema.Table(tableName).Column(_oldColumnName).Exists()
            && !Schema.Table(tableName).Column(_newColumnName).Exists())
        {
            Rename.Column(_oldColumnName).OnTable(tableName).To(_newColumnName);
        }
    }

    public override void Down()
    {
        var tableName = DPDDefaults.DPDShipmentCustomName;

        // Down applies the same guard in reverse, so it only renames back when the old name is
        // free.
        if (Schema.Table(tableName).Column(_newColumnName).Exists()
            && !Schema.Table(tableName).Column(_oldColumnName).Exists())
        {
            Rename.Column(_newColumnName).OnTable(tableName).To(_oldColumnName);
        }
    }
}
