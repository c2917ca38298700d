/*
 * Defines the price-list table schema for migrations. The name holds up to 150 characters and the
 * code up to 50, and both are required. The external ID is left to the data layer's conventions.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public class PriceListBuilder : NopEntityBuilder<PriceList>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(PriceList.PriceListName)).AsString(150).NotNullable()
            .WithColumn(nameof(PriceList.PriceListCode)).AsString(50).NotNullable();
    }

    #endregion
}
