/*
 * Gives the shipment-event table explicit column types, lengths and nullability. Every event must
 * carry a carrier shipment id, a description of up to 1000 characters and a creation time, while
 * the nop shipment id, status code and location may be null.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Mapping;

/// <summary>
/// Represents a PacketaShipmentEvent entity builder
/// </summary>
public class PacketaShipmentEventBuilder : NopEntityBuilder<PacketaShipmentEvent>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Must be non-null because SchemaMigration makes this column a cascading foreign key to
        // the shipment table and indexes it together with CreatedOnUtc.
        table.WithColumn(nameof(PacketaShipmentEvent.CarrierShipmentId)).AsInt32().NotNullable();
        table.WithColumn(nameof(PacketaShipmentEvent.NopShipmentId)).AsInt32().Nullable();
        table.WithColumn(nameof(PacketaShipmentEvent.EventDesc)).AsString(1000).NotNullable();
        table.WithColumn(nameof(PacketaShipmentEvent.StatusCode)).AsString(50).Nullable();
        table.WithColumn(nameof(PacketaShipmentEvent.Location)).AsString(255).Nullable();
        table.WithColumn(nameof(PacketaShipmentEvent.CreatedOnUtc)).AsDateTime().NotNullable();
    }
}
