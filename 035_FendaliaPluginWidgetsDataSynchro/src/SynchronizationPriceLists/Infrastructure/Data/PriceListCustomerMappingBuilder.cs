/*
 * Defines the table that links price lists to customers. PriceListId and CustomerId are integer
 * foreign keys to the price-list table and to the platform's customer table. Order is declared as
 * an integer.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Core.Domain.Customers;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public class PriceListCustomerMappingBuilder : NopEntityBuilder<PriceListCustomerMapping>
{
    #region Methods
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceListCustomerMapping.PriceListId)).AsInt32().ForeignKey<PriceList>();
        table.WithColumn(nameof(PriceListCustomerMapping.CustomerId)).AsInt32().ForeignKey<Customer>();
        table.WithColumn(nameof(PriceListCustomerMapping.Order)).AsInt32();
    }
    #endregion
}
