using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Mapping
{
    /// <summary>
    /// Represents a plugin entity builder
    /// </summary>
    public class PPLShipmentBuilder : NopEntityBuilder<PPLShipment>
    {

        /// <summary>
        /// Apply entity configuration
        /// </summary>
        /// <param name="table">Create table expression builder</param>
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Status is stored as an int; the default 0 applies to rows inserted without a value.
            table.WithColumn("Status").AsInt32().NotNullable().WithDefaultValue(0);
        }
    }
}
