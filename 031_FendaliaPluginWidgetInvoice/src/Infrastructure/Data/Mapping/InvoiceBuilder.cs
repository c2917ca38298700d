/*
 * Supplies an empty table mapping for InvoiceEntity, so the created table's columns follow
 * nopCommerce's default conventions derived from the entity's properties.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using FluentMigrator.Builders.Create.Table;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Data.Mapping
{
    public class InvoiceBuilder : NopEntityBuilder<InvoiceEntity>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // Use nopCommerce default naming; fluent mapping optional
        }
    }
}
