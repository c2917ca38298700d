/*
 * Defines the table that links price levels to price lists. PriceLevelId and PriceListId are
 * integer foreign keys to the price-level and price-list tables. Order is an integer column, and
 * its nullability is left to the data layer's defaults.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public class PriceLevelPriceListMappingBuilder : NopEntityBuilder<PriceLevelPriceListMapping>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevelPriceListMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>();
        table.WithColumn(nameof(PriceLevelPriceListMapping.PriceListId)).AsInt32().ForeignKey<PriceList>();
        table.WithColumn(nameof(PriceLevelPriceListMapping.Order)).AsInt32();
    }

    #endregion
}
