/*
 * Creates the XMLFeed table when the plugin is installed. AutoReversingMigration derives the down
 * step, which drops the table, from Up.
 */
using FluentMigrator;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Data.Migrations;

[NopMigration(
    "2026-01-13 13:10:00",
    "Misc.XMLFeed schema",
    MigrationProcessType.Installation)]
public class SchemaMigration : AutoReversingMigration
{
    public override void Up()
    {
        Create.TableFor<XMLFeed>();
    }
}
