/*
 * Installation migration that creates the attachment table from the entity's mapping. Being
 * auto-reversing, it drops the table on rollback.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Data
{
    [NopMigration("2025-02-18 09:00:00", "Widget.ProductAttachment base schema", MigrationProcessType.Installation)]
    public class SchemaMigration : AutoReversingMigration
    {
        public override void Up()
        {
            Create.TableFor<ProductAttachmentEntity>();
        }
    }
}
