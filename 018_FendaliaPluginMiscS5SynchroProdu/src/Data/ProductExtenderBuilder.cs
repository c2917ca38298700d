/*
 * Maps ProductExtender to a table whose NOPCProductID references Product with cascade, so deleting
 * a product deletes its extender row. ExternalERPID is not mapped here; the migrations set its
 * type.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Data;

public class ProductExtenderBuilder : NopEntityBuilder<ProductExtender>
{
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(ProductExtender.NOPCProductID))
            .AsInt32()
            .NotNullable()
            .ForeignKey<Product>()
            .OnDeleteOrUpdate(System.Data.Rule.Cascade);
    }
}
