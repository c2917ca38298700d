/*
 * Adds two non-null boolean columns to the shipping option table as an update migration, and
 * removes them on rollback. Each column is checked for existence before it is added or dropped, so
 * running Up or Down again, or against a table that already has or already lacks a column, changes
 * nothing for that column. The two columns are handled independently, so a table holding only one
 * of them still gets the other.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Fendalia.Plugin.Shipping.DPD;

namespace Fendalia.Plugin.Shipping.DPD.Infrastructure.Data.Migrations
{
    /// <summary>
    /// Adds AllowBoxDelivery and ForbidCashOnDeliveryPaymentMethod columns to DPDShippingOption table.
    /// </summary>
    [NopMigration("2025-09-26 15:00:00", "Shipping.DPD: added AllowBoxDelivery and ForbidCashOnDeliveryPaymentMethod to DPDShippingOption (4.80.2)", MigrationProcessType.Update)]
    public class AddAllowBoxDeliveryToDPDShippingOption : Migration
    {
        /// <summary>
        /// Collect the UP migration expressions
        /// </summary>
        public override void Up()
        {
            var tableName = DPDDefaults.DPDShippingOptionCustomName;

            if (!Schema.Table(tableName)
                .Column("AllowBoxDelivery")
                .Exists())
            {
                // The default fills existing rows when the column is added, so every option
                // already stored starts with box delivery allowed.
                Alter.Table(tableName)
                    .AddColumn("AllowBoxDelivery")
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(true);
            }

            if (!Schema.Table(tableName)
                .Column("ForbidCashOnDeliveryPaymentMethod")
                .Exists())
            {
                // Existing options get false here, so cash on delivery stays permitted for them
                // until an option is changed.
                Alter.Table(tableName)
                    .AddColumn("ForbidCashOnDeliveryPaymentMethod")
                    .AsBoolean()
                    .NotNullable()
                    .WithDefaultValue(false);
            }
        }

        /// <summary>
        /// Collect the DOWN migration expressions
        /// </summary>
        public override void Down()
        {
            var tableName = DPDDefaults.DPDShippingOptionCustomName;

            if (Schema.Table(tableName)
                .Column("AllowBoxDelivery")
                .Exists())
            {
                // Dropping the column discards the per-option values; running Up again restores
                // only the default.
                Delete.Column("AllowBoxDelivery")
                    .FromTable(tableName);
            }

            if (Schema.Table(tableName)
                .Column("ForbidCashOnDeliveryPaymentMethod")
                .Exists())
            {
                Delete.Column("ForbidCashOnDeliveryPaymentMethod")
                    .FromTable(tableName);
            }
        }
    }
}
