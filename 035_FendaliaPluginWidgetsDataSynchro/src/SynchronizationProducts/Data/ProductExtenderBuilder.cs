/*
 * Creates the ProductExtender columns: a required integer product id and a required external id of
 * up to 50 characters.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Data
{
    public partial class ProductExtenderBuilder : NopEntityBuilder<ProductExtender>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
            // No foreign key is declared here, so deleting a product does not cascade to these
            // rows.
            table.WithColumn(nameof(ProductExtender.NOPCProductID)).AsInt32().NotNullable()
                .WithColumn(nameof(ProductExtender.ExternalID)).AsString(50).NotNullable();
        }
    }
}
