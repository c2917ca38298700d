/*
 * Creates the plugin's three tables at installation from the entity classes and their builders,
 * then adds foreign keys and indexes. AutoReversingMigration derives Down from these create
 * statements, so removal drops them in reverse order without a hand-written Down.
 */
using FluentMigrator;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Migrations
{
    [NopMigration("2025-06-30 15:50:00", "Shipping.PPL schema", MigrationProcessType.Installation)]
    public class SchemaMigration : AutoReversingMigration
    {
        public override void Up()
        {
            var tblPPLShipment = PPLDefaults.PPLShipmentCustomName;
            var tblPPLShipmentEvent = PPLDefaults.PPLShipmentEventCustomName;

            Create.TableFor<PPLShipment>();
            Create.TableFor<PPLShipmentEvent>();

            Create.TableFor<PPLShippingOption>();

            // Deleting a customer cascades to that customer's shipments, and through the next key
            // to the events of those shipments.
            Create.ForeignKey("FK_PPLShipment_Customer")
                .FromTable(tblPPLShipment).ForeignColumn("CustomerId")
                .ToTable("Customer").PrimaryColumn("Id")
                .OnDelete(System.Data.Rule.Cascade)
                .OnUpdate(System.Data.Rule.Cascade);

            // CarrierShipmentId is the non-nullable column defined in PPLShipmentEventBuilder, so
            // every event must point at an existing shipment row.
            Create.ForeignKey("FK_PPLShipmentEvent_PPLShipment")
                .FromTable(tblPPLShipmentEvent).ForeignColumn("CarrierShipmentId")
                .ToTable(tblPPLShipment).PrimaryColumn("Id")
                .OnDelete(System.Data.Rule.Cascade)
                .OnUpdate(System.Data.Rule.Cascade);

            Create.Index($"IX_{tblPPLShipment}_CustomerId").OnTable(tblPPLShipment).OnColumn("CustomerId").Ascending().WithOptions().NonClustered();
            // The index is sorted by shipment and then by newest event first, so a shipment's
            // events can be read from it newest first.
            Create.Index($"IX_{tblPPLShipmentEvent}_CarrierShipmentId_CreatedOnUtc")
                .OnTable(tblPPLShipmentEvent)
                .OnColumn("CarrierShipmentId").Ascending()
                .OnColumn("CreatedOnUtc").Descending()
                .WithOptions().NonClustered();
        }
    }
}
