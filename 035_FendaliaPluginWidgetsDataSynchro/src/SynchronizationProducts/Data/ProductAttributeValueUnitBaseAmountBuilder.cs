/*
 * Defines the columns for the ProductAttributeValueUnitBaseAmount table when a migration creates
 * it.
 */
using Nop.Core.Domain.Catalog;
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using System.Data;


namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Data
{
    public partial class ProductAttributeValueUnitBaseAmountBuilder : NopEntityBuilder<ProductAttributeValueUnitBaseAmount>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // The foreign key to ProductAttributeValue cascades on both delete and update, so
            // removing an attribute value removes its rows here. decimal(18,6) keeps six places
            // after the point, for example 0.125000, and up to twelve digits before it.
            table.WithColumn(nameof(ProductAttributeValueUnitBaseAmount.ProductAttributeValueID)).AsInt32().NotNullable()
                .ForeignKey<ProductAttributeValue>(onDelete: Rule.Cascade)
                .OnDeleteOrUpdate(Rule.Cascade)
                .WithColumn(nameof(ProductAttributeValueUnitBaseAmount.AmountPerBasicUnit)).AsDecimal(18, 6).NotNullable();
        }
    }
}
