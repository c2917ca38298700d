/*
 * Configures the DPD shipment table so the Status enum is stored as a non-null integer column with
 * a database default of 0.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Shipping.DPD.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Mappings;

public class DPDShipmentBuilder : NopEntityBuilder<DPDShipment>
{
    #region Methods

    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(DPDShipment.Status)).AsInt32().NotNullable().WithDefaultValue(0);
    }

    #endregion
}
