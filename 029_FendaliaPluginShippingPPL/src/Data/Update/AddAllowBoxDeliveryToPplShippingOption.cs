/*
 * Adds the AllowBoxDelivery flag to an already installed shipping option table, and removes it
 * again on rollback.
 */
using FluentMigrator;
using Nop.Data.Migrations;
using Nop.Data.Extensions;
using Fendalia.Plugin.Shipping.PPL.Domain;

namespace Fendalia.Plugin.Shipping.PPL.Data.Update;

[NopMigration(
    "2025-09-26 12:00:00",
    "Shipping.PPL: add AllowBoxDelivery to PPLShippingOption",
    MigrationProcessType.Update
)]
public class AddAllowBoxDeliveryToPplShippingOption : Migration
{
    public override void Up()
    {
        var table = PPLDefaults.PPLShippingOptionCustomName;

        // Skips the step when the column is already there, as on a table created by
        // SchemaMigration from the current entity. The true default fills every existing row.
        if (!Schema.Table(table).Column(nameof(PPLShippingOption.AllowBoxDelivery)).Exists())
        {
            Alter
                .Table(table)
                .AddColumn(nameof(PPLShippingOption.AllowBoxDelivery)).AsBoolean().NotNullable().WithDefaultValue(true);
        }
    }

    public override void Down()
    {
        var table = PPLDefaults.PPLShippingOptionCustomName;

        // Dropping the column only if it is present keeps rollback from failing when it is absent.
        if (Schema.Table(table).Column(nameof(PPLShippingOption.AllowBoxDelivery)).Exists())
        {
            Delete
                .Column(nameof(PPLShippingOption.AllowBoxDelivery))
                .FromTable(table);
        }
    }
}
