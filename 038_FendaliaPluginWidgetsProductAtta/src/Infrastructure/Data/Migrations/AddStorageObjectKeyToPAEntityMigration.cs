using Nop.Data.Migrations;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using System;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure.Data.Migrations;

/// <summary>
/// Миграция для добавления поля StorageObjectKey в таблицу ProductAttachment.
/// </summary>
[NopMigration(
    "2026-03-10 14:00:00",
    "Widgets.ProductAttachments: add StorageObjectKey to ProductAttachmentEntity",
    MigrationProcessType.Update
)]
public class AddStorageObjectKeyToPAEntityMigration : FluentMigrator.Migration
{
    public override void Up()
    {
        var tableName = ProductAttachmentDefaults.ProductAttachmentEntityCustomName;
        var columnName = nameof(ProductAttachmentEntity.StorageObjectKey);

        // The existence check lets Up run safely on a table that already has the column.
        if (!Schema.Table(tableName).Column(columnName).Exists())
        {
            // Nullable with a 1000-character limit, because rows whose file is held only in
            // BinaryData carry no key.
            Alter.Table(tableName)
                .AddColumn(columnName)
                .AsString(1000) // Строковый тип для хранения ключей объектов
                .Nullable();    // Ключи могут отсутствовать или объекты храниться только в базе данных
        }
    }

    public override void Down()
    {
        var tableName = ProductAttachmentDefaults.ProductAttachmentEntityCustomName;
        var columnName = nameof(ProductAttachmentEntity.StorageObjectKey);

        // Dropping the column loses every stored key, and files in external storage can no longer
        // be found from their rows.
        if (Schema.Table(tableName).Column(columnName).Exists())
        {
            Delete.Column(columnName).FromTable(tableName);
        }
    }
}
