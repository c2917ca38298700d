/*
 * Defines the table of level-specific prices. PriceLevelId references the price-level table, and
 * PriceListPriceId references the price-list price table. The Price column is not declared here,
 * so its type and precision come from the data layer's conventions.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public class PriceLevelPriceListPriceMappingBuilder : NopEntityBuilder<PriceLevelPriceListPriceMapping>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevelPriceListPriceMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>();
        table.WithColumn(nameof(PriceLevelPriceListPriceMapping.PriceListPriceId)).AsInt32().ForeignKey<PriceListPrice>();
    }

    #endregion
}
