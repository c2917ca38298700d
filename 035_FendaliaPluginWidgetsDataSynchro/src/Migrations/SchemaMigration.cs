/*
 * Creates the plugin's database schema when the plugin is installed. It adds extender tables for
 * categories, products, customers and orders, side tables for product and customer data, and seven
 * price list tables. It also adds non-clustered indexes on the product and customer ExternalID
 * columns. Because it derives from AutoReversingMigration, FluentMigrator builds the Down step by
 * reversing these Create expressions.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Migrations
{
    /// <summary>
    /// MigrationProcessType.Installation ties this migration to plugin installation, and the
    /// timestamp orders it among other migrations.
    /// </summary>
    [NopMigration("2025-11-05 10:00:00", "Fendalia.Plugins.Widgets.Synchronization base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : AutoReversingMigration
    {
        public override void Up()
        {
            // Each helper creates its tables before any index on them, so every index targets a
            // table that already exists.
            CategoryMigration();
            ProductMigration();
            CustomerMigration();
            OrderMigration();
            PriceListMigration();
        }

        private void CategoryMigration()
        {
            Create.TableFor<CategoryExtender>();
        }

        private void ProductMigration()
        {
            const string indexName = "IX_ProductExtender_ExternalERPID";
            // TableFor builds the table from the entity's mapping, so the columns follow the
            // entity class.
            Create.TableFor<ProductExtender>();
            Create.TableFor<ProductAttributeValueUnitBaseAmount>();

            // The table name is looked up rather than hard-coded, because the mapping may give the
            // table a name other than the class name.
            var tableName = NameCompatibilityManager.GetTableName(typeof(ProductExtender));

            Create
                .Index(indexName)
                .OnTable(tableName)
                .OnColumn(nameof(ProductExtender.ExternalID)).Ascending() // Create index with index options 
                .WithOptions().NonClustered();
        }

        private void CustomerMigration()
        {
            Create.TableFor<CustomerExtender>();
            Create.TableFor<CustomerOzMapping>();

            var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));
            Create
                .Index("IX_CustomerExtender_ExternalERPID")
                .OnTable(tableName)
                .OnColumn(nameof(CustomerExtender.ExternalID)).Ascending() // Create index with index options 
                .WithOptions().NonClustered();
        }

        private void OrderMigration()
        {
            Create.TableFor<OrderExtender>();
        }

        private void PriceListMigration()
        {
            // The seven price list tables are created in the order listed, with the mapping tables
            // after the entities they link.
            Create.TableFor<PriceList>();
            Create.TableFor<PriceListPrice>();
            Create.TableFor<PriceLevel>();
            Create.TableFor<PriceListCustomerMapping>();
            Create.TableFor<PriceLevelCustomerMapping>();
            Create.TableFor<PriceLevelPriceListMapping>();
            Create.TableFor<PriceLevelPriceListPriceMapping>();
        }
    }
}
