/*
 * Creates the attachment table when the plugin is installed, taking columns from the entity's
 * properties and the cascading product foreign key from its builder.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure.Data.Migrations;

/// <summary>
/// Миграция для создания схемы таблицы ProductAttachment.
/// </summary>
[NopMigration(
    "2025-02-18 09:00:00",
    "Widget.ProductAttachment base schema",
    MigrationProcessType.Installation
)]
public class SchemaMigration : AutoReversingMigration { 
    public override void Up() {
        // Because the migration is auto-reversing, a rollback drops this table without a written
        // Down method.
        Create.TableFor<ProductAttachmentEntity>();
    }
}
