/*
 * Update migration that renames the legacy id columns on the shipment and shipment-event tables to
 * CarrierShipmentId and adds a required CarrierPickupOrderId string column to the shipment table.
 * Down renames the columns back and drops the added one. Every step runs behind existence checks,
 * so a missing table, an already renamed column or an existing column is skipped rather than
 * failing, and a rerun changes nothing.
 */
using FluentMigrator;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Migrations;

/// <summary>
/// Renames:
/// - PacketaShipment.PacketaPacketId -> PacketaShipment.CarrierShipmentId
/// - PacketaShipmentEvent.PacketaShipmentId -> PacketaShipmentEvent.CarrierShipmentId
/// Also adds CarrierPickupOrderId to PacketaShipment.
/// </summary>
[NopMigration("2025-12-23 09:50:00", "Shipping.Packeta: rename PacketaPacketId to CarrierShipmentId + add CarrierPickupOrderId (PacketaShipment/PacketaShipmentEvent)", MigrationProcessType.Update)]
public class ShipmentColumnNamesMigration : Migration
{
    private const string _oldColumnName = "PacketaPacketId";
    private const string _oldShipmentEventColumnName = "PacketaShipmentId";
    /// <summary>
    /// Shared target name for both tables, even though their old column names differ.
    /// </summary>
    private const string _newColumnName = "CarrierShipmentId";

    public override void Up()
    {
        RenameColumnIfNeeded(
            PacketaDefaults.PacketaShipmentCustomName,
            _oldColumnName,
            _newColumnName);

        const string newColumnCarrierPickupOrderId = "CarrierPickupOrderId";

        // Created as a non-null column of 64 characters with an empty-string default, so existing
        // shipment rows receive a value when it is added.
        AddStringColumnIfMissing(
            PacketaDefaults.PacketaShipmentCustomName,
            newColumnCarrierPickupOrderId,
            64,
            defaultValue: string.Empty,
            notNullable: true);

        RenameColumnIfNeeded(
            PacketaDefaults.PacketaShipmentEventCustomName,
            _oldShipmentEventColumnName,
            _newColumnName);
    }

    public override void Down()
    {
        RenameColumnIfNeeded(
            PacketaDefaults.PacketaShipmentCustomName,
            _newColumnName,
            _oldColumnName);

        RenameColumnIfNeeded(
            PacketaDefaults.PacketaShipmentEventCustomName,
            _newColumnName,
            _oldShipmentEventColumnName);
        
        // On rollback the column is dropped only if it is present, which keeps Down harmless on a
        // schema where Up never added it.
        const string newColumnCarrierPickupOrderId = "CarrierPickupOrderId";

        if (Schema.Table(PacketaDefaults.PacketaShipmentCustomName).Column(newColumnCarrierPickupOrderId).Exists())
            Delete.Column(newColumnCarrierPickupOrderId).FromTable(PacketaDefaults.PacketaShipmentCustomName);
    }

    /// <summary>
    /// Does nothing when the table is absent. Renames only when the source column exists and the
    /// target does not, so if both exist neither is touched.
    /// </summary>
    private void RenameColumnIfNeeded(string table, string from, string to)
    {
        if (!Schema.Table(table).Exists())
            return;

        if (Schema.Table(table).Column(from).Exists()
            && !Schema.Table(table).Column(to).Exists())
        {
            Rename.Column(from).OnTable(table).To(to);
        }
    }

    /// <summary>
    /// Does nothing when the table is missing or already has the column. Otherwise it adds a string
    /// column of the given size.
    /// </summary>
    private void AddStringColumnIfMissing(string table, string column, int size, string defaultValue, bool notNullable)
    {
        if (!Schema.Table(table).Exists())
            return;

        if (Schema.Table(table).Column(column).Exists()) 
            return;
        
        var col = Alter.Table(table)
            .AddColumn(column)
            .AsString(size);

        // A non-null column gets the supplied default so existing rows can be filled; a nullable
        // column gets no default.
        if (notNullable)
            col.NotNullable().WithDefaultValue(defaultValue);
        else
            col.Nullable();
    }
}
