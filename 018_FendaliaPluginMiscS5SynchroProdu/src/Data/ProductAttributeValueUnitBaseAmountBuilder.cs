/*
 * Defines the unit-base-amount table for nopCommerce's schema builder: an integer reference to
 * ProductAttributeValue and a decimal amount per basic unit.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Data;

public class ProductAttributeValueUnitBaseAmountBuilder : NopEntityBuilder<ProductAttributeValueUnitBaseAmount>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
         // The foreign key cascades, so deleting or re-keying an attribute value removes or
         // updates its row here. Decimal(18, 6) keeps six places after the point and at most
         // twelve before it, e.g. 0.333333.
         table
            .WithColumn(nameof(ProductAttributeValueUnitBaseAmount.ProductAttributeValueID))
            .AsInt32()
            .NotNullable()
            .ForeignKey<ProductAttributeValue>()
            .OnDeleteOrUpdate(System.Data.Rule.Cascade)
            .WithColumn(nameof(ProductAttributeValueUnitBaseAmount.AmountPerBasicUnit))
            .AsDecimal(18, 6)
            .NotNullable();
    }
}
