/*
 * Declares the shipment event table's columns with explicit types, lengths and nullability,
 * matching the nullable properties of PPLShipmentEvent.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Shipping.PPL.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Data;

public class PPLShipmentEventBuilder : NopEntityBuilder<PPLShipmentEvent>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PPLShipmentEvent.PPLShipmentId)).AsInt32().NotNullable();
        table.WithColumn(nameof(PPLShipmentEvent.NopShipmentId)).AsInt32().Nullable();
        // Event descriptions longer than 1000 characters, status codes over 50 or locations over
        // 255 do not fit these columns.
        table.WithColumn(nameof(PPLShipmentEvent.EventDesc)).AsString(1000).NotNullable();
        table.WithColumn(nameof(PPLShipmentEvent.StatusCode)).AsString(50).Nullable();
        table.WithColumn(nameof(PPLShipmentEvent.Location)).AsString(255).Nullable();
        table.WithColumn(nameof(PPLShipmentEvent.CreatedOnUtc)).AsDateTime().NotNullable();
    }
}
