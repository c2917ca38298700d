/*
 * Defines the table that links price levels to customers. PriceLevelId and CustomerId are integer
 * foreign keys to the price-level table and to the platform's customer table. Order is declared as
 * an integer, with no nullability stated here.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public class PriceLevelCustomerMappingBuilder : NopEntityBuilder<PriceLevelCustomerMapping>
{
    #region Methods
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevelCustomerMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>();
        table.WithColumn(nameof(PriceLevelCustomerMapping.CustomerId)).AsInt32().ForeignKey<Customer>();
        table.WithColumn(nameof(PriceLevelCustomerMapping.Order)).AsInt32();
    }
    #endregion
}
