/*
 * Builds the shipping-option table without overriding any column, so every column comes from the
 * framework's default mapping of PacketaShippingOption.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Shipping.Packeta.Core.Domain;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Mapping;

/// <summary>
/// Represents a PacketaShippingOption entity builder
/// </summary>
public class PacketaShippingOptionBuilder : NopEntityBuilder<PacketaShippingOption>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
    }
}
