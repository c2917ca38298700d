/*
 * Installs and removes the plugin's schema. Up creates both tables from their builders, then makes
 * ExternalERPID a nullable 128-character string and indexes it. Down first deletes catalog data
 * for the products listed in the extender table, namely pictures, picture mappings, category
 * mappings, URL records and the products themselves. Only then does it drop the index and both
 * tables, because every delete reads the extender table. Each step checks that its objects exist,
 * so Down can run on a partly installed schema.
 */
using FluentMigrator;
using Fendalia.Plugin.Misc.S5SynchroProduct.Domain;
using Nop.Data.Extensions;
using Nop.Data.Migrations;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.S5SynchroProduct.Data;

/// <summary>
/// Installation type: this runs when the plugin is installed.
/// </summary>
[NopMigration("2025-05-30 15:00:00", "Misc.SynchroProductJob base schema", MigrationProcessType.Installation)]
public class SchemaMigration : Migration
{
    /// <summary>
    /// Shared by Up, which creates the index, and Down, which drops it.
    /// </summary>
    private string indexName = "IX_ProductExtender_ExternalERPID";

    public override void Up()
    {
        Create.TableFor<ProductExtender>();
        Create.TableFor<ProductAttributeValueUnitBaseAmount>();
        
        var productTable = NameCompatibilityManager.GetTableName(typeof(ProductExtender));
        
        // Sets a bounded length on the column before the next step builds an index over it.
        Alter.Column(nameof(ProductExtender.ExternalERPID))
            .OnTable(productTable)
            .AsString(128)
            .Nullable();
        
        Create.Index(indexName)
            .OnTable(productTable)
            .OnColumn(nameof(ProductExtender.ExternalERPID)).Ascending()
            .WithOptions().NonClustered();
    }
    
    public override void Down()
    {
        var productTable = NameCompatibilityManager.GetTableName(typeof(ProductExtender));
        var productUnitTable = NameCompatibilityManager.GetTableName(typeof(ProductAttributeValueUnitBaseAmount));

        // Pictures go first because they are found through Product_Picture_Mapping, which the next
        // statement empties.
        Execute.Sql($@"
      IF OBJECT_ID('dbo.Product_Picture_Mapping', 'U') IS NOT NULL
         AND OBJECT_ID('dbo.Picture', 'U') IS NOT NULL
         AND OBJECT_ID('dbo.{productTable}', 'U') IS NOT NULL
      BEGIN
          DELETE pic
          FROM Picture pic
          INNER JOIN Product_Picture_Mapping ppm ON ppm.PictureId = pic.Id
          INNER JOIN {productTable} ext ON ppm.ProductId = ext.NOPCProductID;
      END
      ");

        Execute.Sql($@"
        IF OBJECT_ID('dbo.Product_Picture_Mapping', 'U') IS NOT NULL
           AND OBJECT_ID('dbo.{productTable}', 'U') IS NOT NULL
        BEGIN
            DELETE ppm
            FROM Product_Picture_Mapping ppm
            WHERE ppm.ProductId IN (SELECT NOPCProductID FROM {productTable});
        END
      ");
        
        Execute.Sql($@"
        IF OBJECT_ID('dbo.Product_Category_Mapping', 'U') IS NOT NULL
            AND OBJECT_ID('dbo.{productTable}', 'U') IS NOT NULL
        BEGIN
            DELETE FROM Product_Category_Mapping
            WHERE ProductId IN (SELECT NOPCProductID FROM {productTable});
        END
      ");

        // Products go last among the data deletes: the cascade on NOPCProductID removes the
        // matching extender rows, and every earlier subquery depends on them.
        Execute.Sql($@"
        IF OBJECT_ID('dbo.{productTable}', 'U') IS NOT NULL
        BEGIN
            DELETE FROM UrlRecord
            WHERE EntityName = 'Product'
            AND EntityId IN (SELECT NOPCProductID FROM {productTable});

            DELETE FROM Product
            WHERE Id IN (SELECT NOPCProductID FROM {productTable});
        END
    ");
        // The index is dropped before its table.
        Execute.Sql($@"
        IF EXISTS (SELECT * FROM sys.indexes WHERE name = '{indexName}')
        DROP INDEX {indexName} ON {productTable};
    ");

        Execute.Sql($@"
        IF EXISTS (SELECT * FROM sys.foreign_keys WHERE name = 'PK_ProductExtender')
        ALTER TABLE {productTable} DROP CONSTRAINT PK_ProductExtender;
    ");

        Execute.Sql($@"
        IF OBJECT_ID('dbo.{productTable}', 'U') IS NOT NULL
        DROP TABLE {productTable};
    ");
        // The unit table is dropped last, with the same existence check as the extender table.
        Execute.Sql($@"
        IF OBJECT_ID('dbo.{productUnitTable}', 'U') IS NOT NULL
        DROP TABLE {productUnitTable};
    ");
    }
}
