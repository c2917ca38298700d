/*
 * Extends the generated ProductAttachmentEntity table with a foreign key from ProductID to the
 * Product table. Deletes and updates cascade, so removing a product removes its attachments.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using System.Data;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Data
{
    public class ProductAttachmentBuilder : NopEntityBuilder<ProductAttachmentEntity>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            table.WithColumn(nameof(ProductAttachmentEntity.ProductID)).AsInt32()
                .ForeignKey<Product>(onDelete:Rule.Cascade)
                .OnDeleteOrUpdate(Rule.Cascade);
        }
    }
}
