/*
 * Defines the price-list price table. PriceListId references the price-list table, and ProductId
 * references the platform's product table. Price and the external ID are not declared here and
 * follow the data layer's conventions.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public class PriceListPriceBuilder : NopEntityBuilder<PriceListPrice>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceListPrice.PriceListId)).AsInt32().ForeignKey<PriceList>();
        table.WithColumn(nameof(PriceListPrice.ProductId)).AsInt32().ForeignKey<Product>();
    }

    #endregion
}
