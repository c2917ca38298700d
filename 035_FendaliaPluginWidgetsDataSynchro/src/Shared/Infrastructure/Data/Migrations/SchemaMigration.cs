/*
 * Installation migration that creates the plugin's tables. These are the extender tables for
 * categories, products, customers, orders and stores, plus the price-list, price-level and mapping
 * tables. Product and customer extenders also get a non-clustered ascending index on ExternalID.
 * As an AutoReversingMigration, its rollback is derived from these Create expressions.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationOrders.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCategories.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationStores.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure.Data.Migrations;

/// <summary>
/// Base schema migration for the DataSynchronization plugin
/// </summary>
[NopMigration("2026-03-03 10:00:00", "Fendalia.Plugins.Widgets.Synchronization base schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    /// <summary>
    /// Collect the UP migration expressions
    /// </summary>
    public override void Up()
    {
        
        CategoryMigration();
        ProductMigration();
        CustomerMigration();
        OrderMigration();
        PriceListMigration();
        // Fresh installs get the store table here. StoreUpdateMigration creates it, when absent,
        // on installations that predate it.
        StoreMigration();
    }
    private void StoreMigration()
    {
        Create.TableFor<StoreExtender>();
    }
    private void CategoryMigration()
    {
        Create.TableFor<CategoryExtender>();
    }
    private void ProductMigration()
    {
        var indexName = "IX_ProductExtender_ExternalERPID";
        Create.TableFor<ProductExtender>();
        Create.TableFor<ProductAttributeValueUnitBaseAmount>();
        // The name comes from the mapping layer, so the index targets the same table name that
        // TableFor created.
        var tableName = NameCompatibilityManager.GetTableName(typeof(ProductExtender));

        // The index is not unique, so several rows may share an ExternalID. It only speeds up
        // lookups by that column.
        Create.Index(indexName)
            .OnTable(tableName)
                .OnColumn("ExternalID").Ascending()
            .WithOptions().NonClustered();
        
    }
    private void CustomerMigration()
    {
        var indexName = "IX_CustomerExtender_ExternalERPID";
        Create.TableFor<CustomerExtender>();
        var tableName = NameCompatibilityManager.GetTableName(typeof(CustomerExtender));

        // Same index shape as for products, on the customer extender's ExternalID column.
        Create.Index(indexName)
            .OnTable(tableName)
                .OnColumn("ExternalID").Ascending()
            .WithOptions().NonClustered();
    }
    private void OrderMigration()
    {        
        Create.TableFor<OrderExtender>();
    }
    private void PriceListMigration()
    {
        Create.TableFor<PriceList>();
        Create.TableFor<PriceListPrice>();
        Create.TableFor<PriceLevel>();
        Create.TableFor<PriceListCustomerMapping>();
        Create.TableFor<PriceLevelCustomerMapping>();
        Create.TableFor<PriceLevelPriceListMapping>();
        Create.TableFor<PriceLevelPriceListPriceMapping>();
    }
}
