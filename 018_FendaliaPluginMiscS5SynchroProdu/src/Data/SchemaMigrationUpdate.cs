using FluentMigrator;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Data;

/// <summary>
/// Runs on update and brings existing installs to the custom table names and the string identifier.
/// </summary>
[NopMigration("2025-09-26 13:00:00", "Misc.SynchroProductJob base schema", MigrationProcessType.Update)]
public class SchemaMigrationUpdate : Migration
{
    /// <summary>
    /// Turns the identifier back into a non-null GUID, which can only succeed if every stored value
    /// is a valid GUID.
    /// </summary>
    public override void Down()
    {
        var productTable = NameCompatibilityManager.GetTableName(typeof(ProductExtender));

        Alter.Column(nameof(ProductExtender.ExternalERPID))
            .OnTable(productTable)
            .AsGuid()
            .NotNullable();
    }

    public override void Up()
    {
        var productUnitTable = NameCompatibilityManager.GetTableName(typeof(ProductAttributeValueUnitBaseAmount));
        var productTable = NameCompatibilityManager.GetTableName(typeof(ProductExtender));

        // Renames the old table only when the target name is still free, so a repeated run does
        // not clash with an existing table.
        if (Schema.Table("ProductExtender").Exists()
            && !Schema.Table(productTable).Exists())
        {
            Rename.Table("ProductExtender").To(productTable);
        }

        // Renames the existing unit table, or creates it when neither name is present.
        if (!Schema.Table(productUnitTable).Exists())
        {
            if (Schema.Table("ProductAttributeValueUnitBaseAmount").Exists())
            {
                Rename.Table("ProductAttributeValueUnitBaseAmount").To(productUnitTable);
            }
            else
            {
                Create.TableFor<ProductAttributeValueUnitBaseAmount>();
            }
        }

        // Brings the identifier to the installation schema's nullable 128-character string, which
        // the database also accepts on a column that installation has already indexed.
        Alter.Column(nameof(ProductExtender.ExternalERPID))
            .OnTable(productTable)
            .AsString(128)
            .Nullable();
    }
}
