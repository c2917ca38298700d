/*
 * Describes the columns FluentMigrator creates for each plugin table. Price lists and price levels
 * get a required name of up to 150 characters and a required code of up to 50. The price and
 * mapping tables get int foreign keys, and the customer and level mappings also get an int Order.
 * Every foreign key cascades on delete, so rows are removed along with what they reference.
 * Example: deleting price list 3 removes its PriceListPrice rows, each of those removes its
 * PriceLevelPriceListPriceMapping rows, and its customer and level mappings are removed too.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using System.Data;

namespace Fendalia.Plugin.Widgets.PriceList.Data;

public class PriceListBuilder : NopEntityBuilder<Domain.PriceList>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table
            .WithColumn(nameof(Domain.PriceList.PriceListName))
            .AsString(150).NotNullable();

        table
            .WithColumn(nameof(Domain.PriceList.PriceListCode))
            .AsString(50).NotNullable();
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
        table
            .WithColumn(nameof(PriceLevel.PriceLevelName))
            .AsString(150).NotNullable();

        table
            .WithColumn(nameof(PriceLevel.PriceLevelCode))
            .AsString(50).NotNullable();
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
        // A price row belongs to one list and one product; deleting the product removes its prices
        // from every list, which in turn drops their level mappings.
        table.WithColumn(nameof(PriceListPrice.PriceListId)).AsInt32().ForeignKey<Domain.PriceList>(onDelete: Rule.Cascade);

        table.WithColumn(nameof(PriceListPrice.ProductId)).AsInt32().ForeignKey<Product>(onDelete: Rule.Cascade);
    }
}

public class PriceListCustomerMappingBuilder : NopEntityBuilder<PriceListCustomerMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceListCustomerMapping.PriceListId)).AsInt32().ForeignKey<Domain.PriceList>(onDelete: Rule.Cascade);

        // Deleting a customer removes their price list assignments but leaves the list itself.
        table.WithColumn(nameof(PriceListCustomerMapping.CustomerId)).AsInt32().ForeignKey<Customer>(onDelete: Rule.Cascade);

        // Order is a plain int with no key, index or default set here.
        table.WithColumn(nameof(PriceListCustomerMapping.Order)).AsInt32();
    }
}

public class PriceLevelCustomerMappingBuilder : NopEntityBuilder<PriceLevelCustomerMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        table.WithColumn(nameof(PriceLevelCustomerMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>(onDelete: Rule.Cascade);

        // Same cascade rule as the price list customer mapping: a deleted customer loses only its
        // level assignments.
        table.WithColumn(nameof(PriceLevelCustomerMapping.CustomerId)).AsInt32().ForeignKey<Customer>(onDelete: Rule.Cascade);

        table.WithColumn(nameof(PriceLevelCustomerMapping.Order)).AsInt32();
    }
}

public class PriceLevelPriceListMappingBuilder : NopEntityBuilder<PriceLevelPriceListMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Links a level to a list; deleting either side removes only this link, not the other
        // entity.
        table.WithColumn(nameof(PriceLevelPriceListMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>(onDelete: Rule.Cascade);

        table.WithColumn(nameof(PriceLevelPriceListMapping.PriceListId)).AsInt32().ForeignKey<Domain.PriceList>(onDelete: Rule.Cascade);

        table.WithColumn(nameof(PriceLevelPriceListMapping.Order)).AsInt32();
    }
}

public class PriceLevelPriceListPriceMappingBuilder : NopEntityBuilder<PriceLevelPriceListPriceMapping>
{
    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
        // Links a level to a single price row rather than to a whole list; deleting the level or
        // that price removes only this link.
        table.WithColumn(nameof(PriceLevelPriceListPriceMapping.PriceLevelId)).AsInt32().ForeignKey<PriceLevel>(onDelete: Rule.Cascade);

        table.WithColumn(nameof(PriceLevelPriceListPriceMapping.PriceListPriceId)).AsInt32().ForeignKey<PriceListPrice>(onDelete: Rule.Cascade);
    }
}
