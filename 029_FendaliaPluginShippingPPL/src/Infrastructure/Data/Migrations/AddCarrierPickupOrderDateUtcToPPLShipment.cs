/*
 * Adds a nullable CarrierPickupOrderDateUtc column to the shipment table on plugin update, and
 * Down drops it on rollback. Each step first checks whether the column exists, so a repeated run
 * leaves the schema unchanged.
 */
using FluentMigrator;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Migrations
{
    [NopMigration("2026-02-06 17:00:00", "Shipping.PPL: added CarrierPickupOrderDateUtc to PPLShipment", MigrationProcessType.Update)]
    public class AddCarrierPickupOrderDateUtcToPplShipment : Migration
    {
        public override void Up()
        {
            var table = PPLDefaults.PPLShipmentCustomName;
            var column = "CarrierPickupOrderDateUtc";

            if (!Schema.Table(table).Column(column).Exists())
            {
                // Nullable, so existing shipments keep no value and no default date has to be
                // supplied; AsDateTime2 maps the column to the DateTime2 database type.
                Alter.Table(table)
                    .AddColumn(column)
                    .AsDateTime2()
                    .Nullable();
            }
        }

        public override void Down()
        {
            var table = PPLDefaults.PPLShipmentCustomName;
            var column = "CarrierPickupOrderDateUtc";

            if (Schema.Table(table).Column(column).Exists())
            {
                Delete.Column(column).FromTable(table);
            }
        }
    }
}
