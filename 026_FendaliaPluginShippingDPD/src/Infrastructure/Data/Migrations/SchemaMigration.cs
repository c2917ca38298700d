/*
 * Creates the plugin's shipping option, shipment and shipment event tables from their entity
 * mappings at installation. It then links shipments to customers and events to shipments with
 * cascading foreign keys, and adds two non-clustered indexes. As an AutoReversingMigration it has
 * no Down; FluentMigrator derives the rollback from these create expressions.
 */
using System.Data;
using FluentMigrator;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations;

/// <summary>
/// Represents DPD shipping schema migration
/// </summary>
[NopMigration("2025-07-04 15:50:00", "Shipping.DPDShippingObjectsSchema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        //tables
        var pickupPointsTable = DPDDefaults.DPDShipmentCustomName;
        var pickupPointsEventsTable = DPDDefaults.DPDShipmentEventCustomName;

        // All three tables are created before any foreign key, since each key needs both of its
        // tables to exist.
        Create.TableFor<DPDShippingOption>();
        Create.TableFor<DPDShipment>();
        Create.TableFor<DPDShipmentEvent>();

        // Deleting a customer removes that customer's shipment rows, and the next key then removes
        // their events in turn.
        Create.ForeignKey("FK_DPDShipment_Customer")
            .FromTable(pickupPointsTable).ForeignColumn("CustomerId")
            .ToTable("Customer").PrimaryColumn("Id")
            .OnDelete(Rule.Cascade)
            .OnUpdate(Rule.Cascade);

        // The event's CarrierShipmentId column references the shipment's numeric Id, not the
        // carrier id string kept on the shipment.
        Create.ForeignKey("FK_DPDShipmentEvent_DPDShipment")
            .FromTable(pickupPointsEventsTable).ForeignColumn("CarrierShipmentId")
            .ToTable(pickupPointsTable).PrimaryColumn("Id")
            .OnDelete(Rule.Cascade)
            .OnUpdate(Rule.Cascade);

        Create.Index("IX_" + pickupPointsTable + "_CustomerId").OnTable(pickupPointsTable).OnColumn("CustomerId").Ascending().WithOptions().NonClustered();

        // Events are indexed by shipment and then newest first, which serves reading one
        // shipment's latest events.
        Create.Index("IX_" + pickupPointsEventsTable + "_CarrierShipmentId_CreatedOnUtc")
            .OnTable(pickupPointsEventsTable)
            .OnColumn("CarrierShipmentId").Ascending()
            .OnColumn("CreatedOnUtc").Descending()
            .WithOptions().NonClustered();
    }
}
