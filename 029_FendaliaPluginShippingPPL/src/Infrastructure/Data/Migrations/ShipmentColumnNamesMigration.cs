/*
 * Moves the shipment tables from their older column names to CarrierShipmentId and adds
 * CarrierPickupOrderId during plugin update. Every step goes through a helper that checks the
 * table and column state first. As a result, the migration does nothing where the new layout
 * already exists, such as the event table that SchemaMigration creates with CarrierShipmentId.
 * Down reverses both renames and drops the added column.
 */
using FluentMigrator;
using FluentMigrator.Builders.Create.Index;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Migrations
{
    [NopMigration(
        "2026-01-05 15:00:00",
        "Shipping.PPL: rename PPLPacketId to CarrierShipmentId + add CarrierPickupOrderId (PPLShipment/PPLShipmentEvent)",
        MigrationProcessType.Update
    )]
    public class ShipmentColumnNamesMigration : Migration
    {
        /// <summary>
        /// This is the old column on the shipment table; the event table used a different old name,
        /// but both columns end up with the same new name.
        /// </summary>
        private const string _oldColumnName = "PPLPacketId";
        private const string _oldShipmentEventColumnName = "PPLShipmentId";
        private const string _newColumnName = "CarrierShipmentId";

        public override void Up()
        {
            // 1) Rename PPLPacketId -> CarrierShipmentId (PPLShipment)
            RenameColumnIfNeeded(PPLDefaults.PPLShipmentCustomName, _oldColumnName, _newColumnName);

            // 2) Add CarrierPickupOrderId (PPLShipment)
            var carrierPickupOrderIdColumName = "CarrierPickupOrderId";
            // NOT NULL needs a default so that rows already in the table receive a value; 64 is
            // the column length.
            AddStringColumnIfMissing(PPLDefaults.PPLShipmentCustomName, carrierPickupOrderIdColumName, size: 64, defaultValue: string.Empty, notNullable: true);

            // 3) Rename PPLShipmentId -> CarrierShipmentId (PPLShipmentEvent)
            RenameColumnIfNeeded(PPLDefaults.PPLShipmentEventCustomName, _oldShipmentEventColumnName, _newColumnName);
        }

        public override void Down()
        {
            // vrácení zpět (kdyby to někdy bylo potřeba)
            RenameColumnIfNeeded(PPLDefaults.PPLShipmentCustomName, _newColumnName, _oldColumnName);
            RenameColumnIfNeeded(PPLDefaults.PPLShipmentEventCustomName, _newColumnName, _oldShipmentEventColumnName);

            var carrierPickupOrderIdColumName = "CarrierPickupOrderId";
            // The existence check lets rollback run even when Up never added the column.
            if (Schema.Table(PPLDefaults.PPLShipmentCustomName).Column(carrierPickupOrderIdColumName).Exists())
                Delete.Column(carrierPickupOrderIdColumName).FromTable(PPLDefaults.PPLShipmentCustomName);
        }

        private void RenameColumnIfNeeded(string table, string from, string to)
        {
            // Skips the rename when the table is missing, when the source column is gone, or when
            // the target already exists. The last case avoids renaming onto a name that is already
            // taken.
            if (Schema.Table(table).Exists() && Schema.Table(table).Column(from).Exists() && !Schema.Table(table).Column(to).Exists())
            {
                Rename.Column(from).OnTable(table).To(to);
            }
        }

        private void AddStringColumnIfMissing(string table, string column, int size, string defaultValue, bool notNullable)
        {
            if (!Schema.Table(table).Exists())
                return;

            if (!Schema.Table(table).Column(column).Exists())
            {
                var add = Alter.Table(table)
                    .AddColumn(column)
                    .AsString(size);

                // The default is attached only to non-nullable columns, where existing rows need
                // it.
                if (notNullable)
                    add.NotNullable().WithDefaultValue(defaultValue);
                else
                    add.Nullable();
            }
        }
    }
}
