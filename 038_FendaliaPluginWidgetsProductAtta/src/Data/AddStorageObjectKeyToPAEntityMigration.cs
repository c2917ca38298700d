/*
 * Update migration that adds a nullable string column StorageObjectKey, up to 1000 characters, to
 * the attachment table named in ProductAttachmentDefaults. Rolling back removes the column again.
 */
using FluentMigrator;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Data
{
    /// <summary>
    /// Přidá sloupec StorageObjectKey do tabulky ProductAttachmentEntity.
    /// </summary>
    [NopMigration("2026-03-10 14:00:00", "Widgets.ProductAttachments: add StorageObjectKey to ProductAttachmentEntity",
        MigrationProcessType.Update)]
    public class AddStorageObjectKeyToPAEntityMigration : Migration
    {
        public override void Up()
        {
            var tableName = ProductAttachmentDefaults.ProductAttachmentEntityCustomName;
            var columnName = "StorageObjectKey";
            var schema = Schema.Table(tableName);

            // The existence check makes Up a no-op on a database that already has the column.
            if (!schema.Column(columnName).Exists())
            {
                Alter.Table(tableName)
                    .AddColumn(columnName).AsString(1000).Nullable();
            }
        }

        public override void Down()
        {
            var tableName = ProductAttachmentDefaults.ProductAttachmentEntityCustomName;
            var columnName = "StorageObjectKey";
            var schema = Schema.Table(tableName);

            // Down likewise drops the column only if it is present.
            if (schema.Column(columnName).Exists())
            {
                Delete.Column(columnName).FromTable(tableName);
            }
        }
    }
}
