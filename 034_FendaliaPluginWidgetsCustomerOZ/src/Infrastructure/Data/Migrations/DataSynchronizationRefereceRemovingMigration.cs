using FluentMigrator;
using Fendalia.Plugin.Widgets.CustomerOZ.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.CustomerOZ.Infrastructure.Data.Migrations;

/// <summary>
/// Represents a SalesReprezentative plugin DataSynchronizationUpgrade migration
/// </summary>
[NopMigration(
    "2026-03-25 16:00:00", 
    "SalesReprezentative(CustomerOZ) plugin entities schema upgrade",
    MigrationProcessType.Update)]
public class DataSynchronizationRefereceRemovingMigration : Migration
{
    public override void Down()
    {
        // Table names resolve through NameCompatibilityManager, so they carry the custom prefixed
        // names.
        var tableName = NameCompatibilityManager.GetTableName(typeof(SalesRepresentative));
        if (Schema.Table(tableName).Exists())
        {
            {
                Delete.Table(tableName);
            }
        }
        
        var tableName2 = NameCompatibilityManager.GetTableName(typeof(SalesRepresentativeCustomerMapping));
        if (Schema.Table(tableName2).Exists())
        {
            {
                Delete.Table(tableName2);
            }
        }
    }
    /// <summary>
    /// Update-time migration that creates each table only if the check does not find it. This keeps
    /// the step from failing where the install migration already created the tables.
    /// </summary>
    public override void Up()
    {
        var tableName = NameCompatibilityManager.GetTableName(typeof(SalesRepresentative));
        if (!Schema.Table(tableName).Exists())
        {
            // Create the SalesRepresentative table.
            // This table contains customers that can become a sales representative and access the others.
            Create.TableFor<SalesRepresentative>();
        }

        var tableName2 = NameCompatibilityManager.GetTableName(typeof(SalesRepresentativeCustomerMapping));
        if (!Schema.Table(tableName2).Exists())
        {
            // Create the SalesRepresentativeCustomerMapping table.
            // This table contains the customers to whom the sales representative can switch between.
            Create.TableFor<SalesRepresentativeCustomerMapping>();
        }
    }
}
