/*
 * Adds a Status column to the shipment table's default mapping, stored as a non-null integer that
 * defaults to 0; the other columns keep the default mapping.
 */
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;
using Fendalia.Plugin.Shipping.PPL.Domain;
using FluentMigrator.Builders;

namespace Fendalia.Plugin.Shipping.PPL.Data;

public class PPLShipmentBuilder : NopEntityBuilder<PPLShipment>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PPLShipment.Status))
             .AsInt32()
             .NotNullable()
             .WithDefaultValue(0);
    }
}
