/*
 * Defines the table columns for ProductAttributeValueUnitBaseAmount: a required foreign key to a
 * product attribute value and a required decimal amount.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Infrastructure.Data;

public class ProductAttributeValueUnitBaseAmountBuilder : NopEntityBuilder<ProductAttributeValueUnitBaseAmount>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Cascade rules remove or update these rows along with the referenced
        // ProductAttributeValue.
        table.WithColumn(nameof(ProductAttributeValueUnitBaseAmount.ProductAttributeValueID)).AsInt32()
            .NotNullable()
            .ForeignKey<ProductAttributeValue>(onDelete: Rule.Cascade)
            .OnDeleteOrUpdate(Rule.Cascade);
        // Precision 18 with scale 6 allows six decimal places and twelve integer digits, so 0.125
        // is stored exactly.
        table.WithColumn(nameof(ProductAttributeValueUnitBaseAmount.AmountPerBasicUnit)).AsDecimal(18, 6)
            .NotNullable();
    }
}
