/*
 * Update migration that adds a nullable datetime2 column, CarrierShipmentCreatedOnUtc, to the
 * shipment table and drops it on rollback. Each direction checks whether the column exists first,
 * so running it a second time, or running it against a schema already in that state, does nothing.
 */
using FluentMigrator;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Migrations;

/// <summary>
/// Adds CarrierShipmentCreatedOnUtc to PacketaShipment
/// </summary>
[NopMigration("2026-03-13 14:32:00", "Shipping.Packeta: added CarrierShipmentCreatedOnUtc", MigrationProcessType.Update)]
public class AddCarrierShipmentCreatedOnUtcToPacketaShipment : Migration
{
    public override void Up()
    {
        var table = PacketaDefaults.PacketaShipmentCustomName;
        const string col = "CarrierShipmentCreatedOnUtc";

        // Nullable, so shipments created before this migration are left with no creation time.
        if (!Schema.Table(table).Column(col).Exists())
        {
            Alter.Table(table)
                .AddColumn(col)
                .AsDateTime2()
                .Nullable();
        }
    }

    public override void Down()
    {
        var table = PacketaDefaults.PacketaShipmentCustomName;
        const string col = "CarrierShipmentCreatedOnUtc";

        if (Schema.Table(table).Column(col).Exists())
            Delete.Column(col).FromTable(table);
    }
}
