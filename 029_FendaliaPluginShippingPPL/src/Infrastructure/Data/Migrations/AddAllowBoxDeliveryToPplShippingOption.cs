/*
 * Adds a non-nullable AllowBoxDelivery flag to the shipping option table during plugin update, and
 * Down removes it. Both directions check the column first, so running either one against a schema
 * that already matches changes nothing.
 */
using Fendalia.Plugin.Shipping.PPL.Core.Domain;
using Nop.Data.Migrations;
using FluentMigrator;

namespace Fendalia.Plugin.Shipping.PPL.Infrastructure.Data.Migrations
{
    /// <summary>
    /// Represents a migration plugin schema
    /// </summary>
    [NopMigration("2025-09-26 12:00:00", "Shipping.PPL: add AllowBoxDelivery to PPLShippingOption", MigrationProcessType.Update)]
    public class AddAllowBoxDeliveryToPplShippingOption : Migration
    {
        public override void Up()
        {
            var table = PPLDefaults.PPLShippingOptionCustomName;

            if (Schema.Table(table).Column("AllowBoxDelivery").Exists()) 
                return;

            // The default of true turns box delivery on for every option that already exists, and
            // it lets NOT NULL apply to rows that were there before the column.
            Alter.Table(table)
                .AddColumn("AllowBoxDelivery")
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(true);
        }

        public override void Down()
        {
            var table = PPLDefaults.PPLShippingOptionCustomName;

            if (!Schema.Table(table).Column("AllowBoxDelivery").Exists())
                return;

            Delete.Column("AllowBoxDelivery").FromTable(table);
        }
    }
}
