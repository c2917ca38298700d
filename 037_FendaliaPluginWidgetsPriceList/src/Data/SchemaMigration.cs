/*
 * Creates the plugin's seven tables once at installation from the entity builders' layouts;
 * because it is auto-reversing, its rollback drops them in reverse order.
 */
using FluentMigrator;
using FluentMigrator.Expressions;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Fendalia.Plugin.Widgets.PriceList.Domain;

namespace Fendalia.Plugin.Widgets.PriceList.Data;

[NopMigration("2025-08-04 15:00:00", "Fendalia.Plugins.Widgets.PriceList base schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    public override void Up()
    {
        // Referenced tables come first, so each foreign key's target table exists when the table
        // that points to it is created.
        Create.TableFor<Domain.PriceList>();
        Create.TableFor<PriceListPrice>();
        Create.TableFor<PriceLevel>();
        Create.TableFor<PriceListCustomerMapping>();
        Create.TableFor<PriceLevelCustomerMapping>();
        Create.TableFor<PriceLevelPriceListMapping>();
        Create.TableFor<PriceLevelPriceListPriceMapping>();
    }
}
