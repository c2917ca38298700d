/*
 * Registers a table builder for DPD shipping options; its MapEntity adds no column settings, so no
 * property, Price included, gets a length, nullability or default from here.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Mappings
{
    public class DPDShippingOptionBuilder : NopEntityBuilder<DPDShippingOption>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
        }
    }
}
