/*
 * Creates the plugin's three tables at installation, then links shipments to customers and events
 * to shipments with cascading foreign keys, and adds two lookup indexes.
 */
using System.Data;
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.PPL.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Data;

[NopMigration("2025-06-30 15:50:00", "Shipping.PPL schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    /// <summary>
    /// Because this is an AutoReversingMigration, the reverse step is derived from these Create
    /// calls rather than written out.
    /// </summary>
    public override void Up()
    {
        var shipmentTable = PPLDefaults.PPLShipmentCustomName;
        var shipmentEventTable = PPLDefaults.PPLShipmentEventCustomName;

        // The tables must exist before the foreign keys and indexes below refer to them.
        Create.TableFor<PPLShipment>();
        Create.TableFor<PPLShipmentEvent>();
        Create.TableFor<PPLShippingOption>();

        // Deleting a customer removes that customer's shipments, and through the next key those
        // shipments' events.
        Create.ForeignKey($"FK_PPLShipment_Customer")
            .FromTable(shipmentTable).ForeignColumn(nameof(PPLShipment.CustomerId))
            .ToTable(nameof(Nop.Core.Domain.Customers.Customer)).PrimaryColumn(nameof(Nop.Core.Domain.Customers.Customer.Id))
            .OnDelete(Rule.Cascade)
            .OnUpdate(Rule.Cascade);

        Create.ForeignKey($"FK_PPLShipmentEvent_PPLShipment")
            .FromTable(shipmentEventTable).ForeignColumn(nameof(PPLShipmentEvent.PPLShipmentId))
            .ToTable(shipmentTable).PrimaryColumn(nameof(PPLShipment.Id))
            .OnDelete(Rule.Cascade)
            .OnUpdate(Rule.Cascade);

        Create.Index($"IX_{shipmentTable}_{nameof(PPLShipment.CustomerId)}")
            .OnTable(shipmentTable)
            .OnColumn(nameof(PPLShipment.CustomerId)).Ascending()
            .WithOptions().NonClustered();

        // Events are indexed by shipment, newest first, for reading one shipment's history in
        // reverse time order.
        Create.Index($"IX_{shipmentEventTable}_{nameof(PPLShipmentEvent.PPLShipmentId)}_{nameof(PPLShipmentEvent.CreatedOnUtc)}")
            .OnTable(shipmentEventTable)
            .OnColumn(nameof(PPLShipmentEvent.PPLShipmentId)).Ascending()
            .OnColumn(nameof(PPLShipmentEvent.CreatedOnUtc)).Descending()
            .WithOptions().NonClustered();
    }
}
