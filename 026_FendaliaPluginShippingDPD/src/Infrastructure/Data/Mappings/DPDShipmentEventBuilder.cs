/*
 * Sets the DPD shipment event columns: a required carrier shipment id and an optional Nop shipment
 * id. It adds a required description of up to 1000 characters, an optional status code of up to 50
 * and an optional location of up to 255. A required timestamp completes the table, and values must
 * fit these lengths.
 */
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Mappings;

public class DPDShipmentEventBuilder : NopEntityBuilder<DPDShipmentEvent>
{
    #region Methods

    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(DPDShipmentEvent.CarrierShipmentId)).AsInt32().NotNullable()
            .WithColumn(nameof(DPDShipmentEvent.NopShipmentId)).AsInt32().Nullable()
            .WithColumn(nameof(DPDShipmentEvent.EventDesc)).AsString(1000).NotNullable()
            .WithColumn(nameof(DPDShipmentEvent.StatusCode)).AsString(50).Nullable()
            .WithColumn(nameof(DPDShipmentEvent.Location)).AsString(255).Nullable()
            .WithColumn(nameof(DPDShipmentEvent.CreatedOnUtc)).AsDateTime().NotNullable();
    }

    #endregion
}
