/*
 * Runs when the plugin is installed and creates the invoice table first, then the item table.
 * Because it is a FluentMigrator auto-reversing migration, the reverse step drops these tables
 * without a separate Down method.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using FluentMigrator;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Data.Migrations
{
    [NopMigration("2025-10-15 16:30:00", "Invoice plugin entities schema", MigrationProcessType.Installation)]
    public class SchemaMigration : AutoReversingMigration
    {
        public override void Up()
        {
            _ = InvoiceDefaults.InvoiceCustomName;
            _ = InvoiceDefaults.InvoiceItemCustomName;

            Create.TableFor<InvoiceEntity>();
            Create.TableFor<InvoiceItemEntity>();
        }
    }
}
