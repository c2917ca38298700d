/*
 * Supplies an empty table mapping for InvoiceItemEntity, so the created table's columns follow
 * nopCommerce's default conventions derived from its properties.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Data.Mapping
{
    public class InvoiceItemBuilder : NopEntityBuilder<InvoiceItemEntity>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Use nopCommerce default naming; fluent mapping optional
        }
    }
}
