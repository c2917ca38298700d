/*
 * Creates the ProcessedEmail table during plugin installation; because this is an
 * AutoReversingMigration, the Down step that drops the table is derived from Up.
 */
using FluentMigrator;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;
using Nop.Data;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Data.Migrations
{
    [NopMigration("2025-04-07 16:55:00", "Misc.PaymentEmailConfirmation schema", MigrationProcessType.Installation)]
    public class SchemaMigration : AutoReversingMigration
    {
        /// <summary>
        /// Collects the UP migration expressions
        /// </summary>
        public override void Up()
        {
            // Its columns come from the entity's properties through ProcessedEmailBuilder.
            Create.TableFor<ProcessedEmail>();
        }
    }
}
