/*
 * Defines the table columns for the price-list entities: names and codes for price lists and
 * levels, and integer foreign keys linking prices, customers and levels. Every key cascades on
 * delete. Removing a price list removes its prices, its customer and level mappings, and, through
 * the prices, the level-to-price mappings. Removing a product or customer removes the rows that
 * point to it.
 */
using System.Data;
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Data;

public class PriceListBuilder : NopEntityBuilder<PriceList>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // The name is limited to 150 characters and the code to 50, and both are required; the
        // price level builder uses the same limits.
        table.WithColumn(nameof(PriceList.PriceListName)).AsString(150).NotNullable();
        table.WithColumn(nameof(PriceList.PriceListCode)).AsString(50).NotNullable();
    }
}


public class PriceLevelBuilder : NopEntityBuilder<PriceLevel>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevel.PriceLevelName)).AsString(150).NotNullable();
        table.WithColumn(nameof(PriceLevel.PriceLevelCode)).AsString(50).NotNullable();
    }
}


public class PriceListPriceBuilder : NopEntityBuilder<PriceListPrice>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Both keys cascade, so a price row disappears with either its list or its product.
        table.WithColumn(nameof(PriceListPrice.PriceListId)).AsInt32().ForeignKey<PriceList>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceListPrice.ProductId)).AsInt32().ForeignKey<global::Nop.Core.Domain.Catalog.Product>(onDelete: Rule.Cascade);
    }
}


/// <summary>
/// Links a customer to a price list; deleting either end deletes the link.
/// </summary>
public class PriceListCustomerMappingBuilder : NopEntityBuilder<PriceListCustomerMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceListCustomerMapping.PriceListId)).AsInt32().ForeignKey<PriceList>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceListCustomerMapping.CustomerId)).AsInt32().ForeignKey<global::Nop.Core.Domain.Customers.Customer>(onDelete: Rule.Cascade);
        // Order is a plain integer with no key or constraint here; any meaning as a ranking comes
        // from the code that reads it.
        table.WithColumn(nameof(PriceListCustomerMapping.Order)).AsInt32();
    }
}

/// <summary>
/// Same shape as the price-list customer link, but pointing to a price level.
/// </summary>
public class PriceLevelCustomerMappingBuilder : NopEntityBuilder<PriceLevelCustomerMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevelCustomerMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceLevelCustomerMapping.CustomerId)).AsInt32().ForeignKey<global::Nop.Core.Domain.Customers.Customer>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceLevelCustomerMapping.Order)).AsInt32();
    }
}

/// <summary>
/// Joins levels to lists. Because both sides cascade, deleting a level or a list removes the join
/// rows.
/// </summary>
public class PriceLevelPriceListMappingBuilder : NopEntityBuilder<PriceLevelPriceListMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevelPriceListMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceLevelPriceListMapping.PriceListId)).AsInt32().ForeignKey<PriceList>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceLevelPriceListMapping.Order)).AsInt32();
    }
}

/// <summary>
/// Ties a price level to a single price row.
/// </summary>
public class PriceLevelPriceListPriceMappingBuilder : NopEntityBuilder<PriceLevelPriceListPriceMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Deleting a product cascades to its PriceListPrice rows and from there to these rows, two
        // steps down.
        table.WithColumn(nameof(PriceLevelPriceListPriceMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>(onDelete: Rule.Cascade);
        table.WithColumn(nameof(PriceLevelPriceListPriceMapping.PriceListPriceId)).AsInt32().ForeignKey<PriceListPrice>(onDelete: Rule.Cascade);
    }
}
