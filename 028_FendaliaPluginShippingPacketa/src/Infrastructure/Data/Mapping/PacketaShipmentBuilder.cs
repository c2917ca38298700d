/*
 * Sets the shipment table's Status column as a non-null 32-bit integer that defaults to 0, so rows
 * inserted without a status still satisfy the constraint; the other columns come from the
 * framework's default mapping of the entity.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Mapping;

/// <summary>
/// Represents a PacketaShipment entity builder
/// </summary>
public class PacketaShipmentBuilder : NopEntityBuilder<PacketaShipment>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PacketaShipment.Status)).AsInt32().NotNullable().WithDefaultValue(0);
    }
}
