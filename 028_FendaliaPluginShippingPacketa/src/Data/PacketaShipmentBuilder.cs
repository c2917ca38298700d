/*
 * Customizes the PacketaShipment table at creation time, overriding only the Status column.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.Packeta.Data;

/// <summary>
/// Mapování entity PacketaShipment
/// </summary>
public class PacketaShipmentBuilder : NopEntityBuilder<PacketaShipment>
{
    /// <summary>
    /// Mapuje sloupec Status
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Status is an enum stored as a required integer, and rows inserted without it get 0.
        table.WithColumn(nameof(PacketaShipment.Status)).AsInt32().NotNullable().WithDefaultValue(0);
    }
}
