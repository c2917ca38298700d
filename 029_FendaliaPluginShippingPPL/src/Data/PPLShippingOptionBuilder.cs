/*
 * Maps nothing itself, so every shipping option column comes from the default mapping of the
 * entity's properties.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Shipping.PPL.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Data;

public class PPLShippingOptionBuilder : NopEntityBuilder<PPLShippingOption>
{
    public override void MapEntity(CreateTableExpressionBuilder table) { }
}
