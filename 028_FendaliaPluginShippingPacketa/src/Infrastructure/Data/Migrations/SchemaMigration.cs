/*
 * Installation migration that creates the three plugin tables, links shipments to customers and
 * events to shipments with cascading foreign keys, and adds two nonclustered indexes. The tables
 * must exist before the keys and indexes that reference them are created. Because it is an
 * AutoReversingMigration, its rollback is derived from Up.
 */
using System.Data;
using FluentMigrator;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Migrations;

/// <summary>
/// Initial Packeta shipping tables
/// </summary>
[NopMigration("2025-06-05 11:50:00", "Shipping.PacketaShippingOption schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    public override void Up()
    {
        var shipmentTableName = PacketaDefaults.PacketaShipmentCustomName;
        var shipmentEventTableName = PacketaDefaults.PacketaShipmentEventCustomName;

        Create.TableFor<PacketaShippingOption>();
        Create.TableFor<PacketaShipment>();
        Create.TableFor<PacketaShipmentEvent>();

        // Deleting a customer deletes that customer's shipment rows, and through the next key
        // those shipments' events are deleted as well.
        Create.ForeignKey("FK_PacketaShipment_Customer")
            .FromTable(shipmentTableName).ForeignColumn("CustomerId")
            .ToTable(nameof(Customer)).PrimaryColumn(nameof(Customer.Id))
            .OnDelete(Rule.Cascade)
            .OnUpdate(Rule.Cascade);

        // The event's CarrierShipmentId column points at the shipment's Id primary key, not at the
        // shipment's own CarrierShipmentId column.
        Create.ForeignKey("FK_PacketaShipmentEvent_PacketaShipment")
            .FromTable(shipmentEventTableName).ForeignColumn("CarrierShipmentId")
            .ToTable(shipmentTableName).PrimaryColumn(nameof(PacketaShipment.Id))
            .OnDelete(Rule.Cascade)
            .OnUpdate(Rule.Cascade);

        Create.Index($"IX_{shipmentTableName}_CustomerId").OnTable(shipmentTableName)
            .OnColumn("CustomerId").Ascending()
            .WithOptions().NonClustered();

        // Sorted by shipment ascending, then by CreatedOnUtc descending, which suits reading one
        // shipment's events newest first.
        Create.Index($"IX_{shipmentEventTableName}_CarrierShipmentId_CreatedOnUtc").OnTable(shipmentEventTableName)
            .OnColumn("CarrierShipmentId").Ascending()
            .OnColumn("CreatedOnUtc").Descending()
            .WithOptions().NonClustered();
    }
}
