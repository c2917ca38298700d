using FluentMigrator;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Data.Migrations;

/// <summary>
/// Runs only at installation and creates both plugin tables. Table names come from
/// DataObjectNameCompatibility.
/// </summary>
[NopMigration(
    "2026-03-12 12:00:00",
    "CustomerOZ plugin entities schema",
    MigrationProcessType.Installation
)]
public class SchemaMigration : AutoReversingMigration
{
    /// <summary>
    /// AutoReversingMigration derives Down from these Create calls, so uninstalling drops both
    /// tables.
    /// </summary>
    public override void Up()
    {
        // Create the SalesRepresentative table.
        // This table contains customers that can become a sales representative and access the others.
        Create.TableFor<SalesRepresentative>();

        // Create the SalesRepresentativeCustomerMapping table.
        // This table contains the customers to whom the sales representative can switch between.
        Create.TableFor<SalesRepresentativeCustomerMapping>();
    }
}
