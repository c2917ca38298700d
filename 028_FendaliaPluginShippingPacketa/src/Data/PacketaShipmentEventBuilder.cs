/*
 * Sets the column schema of the shipment event table, fixing the type, nullability and maximum
 * length of each event field.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.Packeta.Data;

/// <summary>
/// Mapování entity PacketaShipmentEvent
/// </summary>
public class PacketaShipmentEventBuilder : NopEntityBuilder<PacketaShipmentEvent>
{
    /// <summary>
    /// Mapuje sloupce tabulky událostí
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // This is the required link to the parent PacketaShipment row, while NopShipmentId below
        // stays nullable like its int? property.
        table.WithColumn(nameof(PacketaShipmentEvent.PacketaShipmentId)).AsInt32().NotNullable();
        table.WithColumn(nameof(PacketaShipmentEvent.NopShipmentId)).AsInt32().Nullable();
        // Event text is required and capped at 1000 characters, the status code at 50 and the
        // location at 255.
        table.WithColumn(nameof(PacketaShipmentEvent.EventDesc)).AsString(1000).NotNullable();
        table.WithColumn(nameof(PacketaShipmentEvent.StatusCode)).AsString(50).Nullable();
        table.WithColumn(nameof(PacketaShipmentEvent.Location)).AsString(255).Nullable();
        table.WithColumn(nameof(PacketaShipmentEvent.CreatedOnUtc)).AsDateTime().NotNullable();
    }
}
