/*
 * Registers the shipping option entity's table mapping without any column overrides.
 */
using Fendalia.Plugin.Shipping.Packeta.Domain;
using Nop.Data.Mapping.Builders;
using FluentMigrator.Builders.Create.Table;

namespace Fendalia.Plugin.Shipping.Packeta.Data;

/// <summary>
/// Mapování entity PacketaShippingOption
/// </summary>
public class PacketaShippingOptionBuilder : NopEntityBuilder<PacketaShippingOption>
{
    /// <summary>
    /// No column is customized here, so the default property mapping applies.
    /// </summary>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
    }
}
