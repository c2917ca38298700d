/*
 * Adds a nullable CarrierShipmentCreatedOnUtc column to the shipment table on plugin update, and
 * Down removes it on rollback. An existence check guards each step, so running either direction
 * twice changes nothing the second time.
 */
using FluentMigrator;
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Migrations
{
    [NopMigration("2026-03-13 14:31:00", "Shipping.PPL: added CarrierShipmentCreatedOnUtc", MigrationProcessType.Update)]
    public class AddCarrierShipmentCreatedOnUtcToPPLShipment : Migration
    {
        public override void Up()
        {
            var table = PPLDefaults.PPLShipmentCustomName;
            var column = "CarrierShipmentCreatedOnUtc";

            if (!Schema.Table(table).Column(column).Exists())
            {
                // Nullable, so shipment rows that already exist simply hold no creation timestamp
                // instead of needing an invented default.
                Alter.Table(table)
                    .AddColumn(column)
                    .AsDateTime2()
                    .Nullable();
            }
        }

        public override void Down()
        {
            var table = PPLDefaults.PPLShipmentCustomName;
            var column = "CarrierShipmentCreatedOnUtc";

            if (Schema.Table(table).Column(column).Exists())
            {
                Delete.Column(column).FromTable(table);
            }
        }
    }
}
