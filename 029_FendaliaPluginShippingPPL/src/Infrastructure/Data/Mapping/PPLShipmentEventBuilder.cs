using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Mapping
{
    /// <summary>
    /// Mapper konfigurace pro entitu PPLShipmentEvent
    /// </summary>
    public class PPLShipmentEventBuilder : NopEntityBuilder<PPLShipmentEvent>
    {
        /// <summary>
        /// The column lengths here cap the stored values; longer descriptions, codes or locations
        /// will not fit.
        /// </summary>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {

            // Carrier shipment
            table.WithColumn("CarrierShipmentId")
                .AsInt32()
                .NotNullable();

            // Nop shipment
            table.WithColumn(nameof(PPLShipmentEvent.NopShipmentId))
                .AsInt32().Nullable();

            // Description
            table.WithColumn(nameof(PPLShipmentEvent.EventDesc))
                .AsString(1000) // Assuming the maximum length is 1000 characters
                .NotNullable();

            // Status code
            table.WithColumn(nameof(PPLShipmentEvent.StatusCode))
                .AsString(50) // Assuming the maximum length is 50 characters
                .Nullable();

            // Location 
            table.WithColumn(nameof(PPLShipmentEvent.Location))
                .AsString(255) // Assuming the maximum length is 255 characters
                .Nullable();

            // created on utc 
            table.WithColumn(nameof(PPLShipmentEvent.CreatedOnUtc))
                .AsDateTime()
                .NotNullable();
        }
    }
}
