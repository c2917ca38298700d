/*
 * Update migration that moves the shipping-option table from column AllowBoxDelivery to
 * RequireDropoffCapability, with a Down that reverses the move. Each direction checks which of the
 * two columns exist and takes one of three actions. If only the target column already exists, it
 * does nothing.
 */
using FluentMigrator;
using FluentMigrator.Builders.Alter.Table;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Shipping.Packeta.Infrastructure.Data.Migrations;

/// <summary>
/// Updates PacketaShippingOption: rename old column AllowBoxDelivery to RequireDropoffCapability (4.80.2)
/// </summary>
[NopMigration("2025-09-26 13:20:00", "Shipping.Packeta: rename AllowBoxDelivery -> RequireDropoffCapability on PacketaShippingOption (4.80.2)", MigrationProcessType.Update)]
public class ShippingOptionUpdateMigration : Migration
{
    public override void Up()
    {
        var table = PacketaDefaults.PacketaShippingOptionCustomName;
        const string oldCol = "AllowBoxDelivery";
        const string newCol = "RequireDropoffCapability";

        var oldExists = Schema.Table(table).Column(oldCol).Exists();
        var newExists = Schema.Table(table).Column(newCol).Exists();

        // When both columns exist, the old one is dropped and its values are not copied into the
        // new one.
        if (oldExists && newExists)
        {
            Delete.Column(oldCol).FromTable(table);
            return;
        }

        if (oldExists && !newExists)
        {
            Rename.Column(oldCol).OnTable(table).To(newCol);
            return;
        }

        // When neither column exists, the new column is created non-null with false in every row.
        if (!oldExists && !newExists)
        {
            Alter.Table(table)
                .AddColumn(newCol)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(false);
        }
    }

    public override void Down()
    {
        var table = PacketaDefaults.PacketaShippingOptionCustomName;
        const string oldCol = "AllowBoxDelivery";
        const string newCol = "RequireDropoffCapability";

        var oldExists = Schema.Table(table).Column(oldCol).Exists();
        var newExists = Schema.Table(table).Column(newCol).Exists();

        // Mirror of Up: when both columns exist, the new column is dropped and the old one is kept
        // with its values.
        if (newExists && oldExists)
        {
            Delete.Column(newCol).FromTable(table);
            return;
        }

        if (newExists && !oldExists)
        {
            Rename.Column(newCol).OnTable(table).To(oldCol);
            return;
        }

        // Recreates the old column with a default of true, the opposite of the default that Up
        // gives the new column.
        if (!newExists && !oldExists)
        {
            Alter.Table(table)
                .AddColumn(oldCol)
                .AsBoolean()
                .NotNullable()
                .WithDefaultValue(true);
        }
    }
}
