/*
 * Installation migration that creates the database tables for invoices and their items from the
 * two entity types. It relies on the table-name mapping from the name-compatibility class.
 */
using FluentMigrator;
using Fendalia.Plugin;
using Fendalia.Plugin.Widget.Invoice.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widget.Invoice.Data;

[NopMigration("2025-10-15 16:30:00", "Invoice plugin entities schema", MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    public override void Up()
    {
        _ = InvoiceDefaults.InvoiceCustomName;
        _ = InvoiceDefaults.InvoiceItemCustomName;

        // The invoice table is created first, then the item table, whose rows hold an InvoiceId
        // that refers to an invoice.
        Create.TableFor<InvoiceEntity>();
        Create.TableFor<InvoiceItemEntity>();
    }
}
