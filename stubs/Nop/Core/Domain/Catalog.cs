// Stand-in for the shop host's catalog entities and settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog;

public partial class Product : BaseEntity, Nop.Core.Domain.Seo.ISlugSupported, Nop.Core.Domain.Security.IAclSupported,
    Nop.Core.Domain.Stores.IStoreMappingSupported, Nop.Core.Domain.Localization.ILocalizedEntity, Nop.Core.Domain.Common.ISoftDeletedEntity
{
    public int ProductTypeId { get; set; } = (int)ProductType.SimpleProduct;
    public int ParentGroupedProductId { get; set; }
    public bool VisibleIndividually { get; set; } = true;
    public string Name { get; set; }
    public string ShortDescription { get; set; }
    public string FullDescription { get; set; }
    public string Sku { get; set; }
    public string Gtin { get; set; }
    public string ManufacturerPartNumber { get; set; }
    public decimal Price { get; set; }
    public decimal OldPrice { get; set; }
    public int OrderMinimumQuantity { get; set; } = 1;
    public int OrderMaximumQuantity { get; set; } = 10000;
    public bool ShowOnHomepage { get; set; }
    public int ProductTemplateId { get; set; }
    public bool IsShipEnabled { get; set; }
    public int DeliveryDateId { get; set; }
    public decimal Weight { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public int StockQuantity { get; set; }
    public int DisplayOrder { get; set; }
    public bool SubjectToAcl { get; set; }
    public bool LimitedToStores { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public DateTime? AvailableStartDateTimeUtc { get; set; }
    public DateTime? AvailableEndDateTimeUtc { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }

    public ProductType ProductType
    {
        get => (ProductType)ProductTypeId;
        set => ProductTypeId = (int)value;
    }
}

public enum ProductType
{
    SimpleProduct = 5,
    GroupedProduct = 10
}

public enum ProductSortingEnum
{
    Position = 0,
    NameAsc = 5,
    NameDesc = 6,
    PriceAsc = 10,
    PriceDesc = 11,
    CreatedOn = 15
}

public partial class CatalogSettings : ISettings
{
}

// Entities the host's product service works with; the parts name them in its constructor.
public partial class CrossSellProduct : BaseEntity { public int ProductId1 { get; set; } public int ProductId2 { get; set; } }
public partial class RelatedProduct : BaseEntity { public int ProductId1 { get; set; } public int ProductId2 { get; set; } }
/// <summary>
/// A specification attribute (e.g. colour, material) products are described by.
/// </summary>
public partial class SpecificationAttribute : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity
{
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class Manufacturer : BaseEntity, Nop.Core.Domain.Localization.ILocalizedEntity { public string Name { get; set; } public bool Published { get; set; } public bool Deleted { get; set; } public int DisplayOrder { get; set; } }
public partial class ProductManufacturer : BaseEntity { public int ProductId { get; set; } public int ManufacturerId { get; set; } public int DisplayOrder { get; set; } }
public partial class ProductAttributeMapping : BaseEntity { public int ProductId { get; set; } public int ProductAttributeId { get; set; } public int AttributeControlTypeId { get; set; } public int DisplayOrder { get; set; } public bool IsRequired { get; set; } }
public partial class ProductAttributeCombination : BaseEntity { public int ProductId { get; set; } public string AttributesXml { get; set; } public string Sku { get; set; } }
public partial class ProductTag : BaseEntity { public string Name { get; set; } }
public partial class ProductProductTagMapping : BaseEntity { public int ProductId { get; set; } public int ProductTagId { get; set; } }
public partial class ProductReview : BaseEntity { public int ProductId { get; set; } public int CustomerId { get; set; } public int Rating { get; set; } }
public partial class ProductReviewHelpfulness : BaseEntity { public int ProductReviewId { get; set; } public bool WasHelpful { get; set; } }
public partial class ProductSpecificationAttribute : BaseEntity { public int ProductId { get; set; } public int SpecificationAttributeOptionId { get; set; } }
public partial class SpecificationAttributeOption : BaseEntity { public int SpecificationAttributeId { get; set; } public string Name { get; set; } }
public partial class ProductVideo : BaseEntity { public int ProductId { get; set; } public int VideoId { get; set; } }
public partial class StockQuantityHistory : BaseEntity { public int ProductId { get; set; } public int QuantityAdjustment { get; set; } public int StockQuantity { get; set; } }
public partial class TierPrice : BaseEntity { public int ProductId { get; set; } public int Quantity { get; set; } public decimal Price { get; set; } }

public partial class Category : BaseEntity, Nop.Core.Domain.Seo.ISlugSupported, Nop.Core.Domain.Security.IAclSupported,
    Nop.Core.Domain.Stores.IStoreMappingSupported, Nop.Core.Domain.Localization.ILocalizedEntity, Nop.Core.Domain.Common.ISoftDeletedEntity
{
    public bool SubjectToAcl { get; set; }
    public bool LimitedToStores { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string MetaKeywords { get; set; }
    public int ParentCategoryId { get; set; }
    public int PictureId { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public int DisplayOrder { get; set; }
    public int CategoryTemplateId { get; set; }
    public int PageSize { get; set; }
    public bool AllowCustomersToSelectPageSize { get; set; }
    public string PageSizeOptions { get; set; }
    public bool IncludeInTopMenu { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}

public partial class ProductCategory : BaseEntity
{
    public int ProductId { get; set; }
    public int CategoryId { get; set; }
    public bool IsFeaturedProduct { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class ProductPicture : BaseEntity
{
    public int ProductId { get; set; }
    public int PictureId { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class ProductWarehouseInventory : BaseEntity
{
    public int ProductId { get; set; }
    public int WarehouseId { get; set; }
    public int StockQuantity { get; set; }
}

public partial class ProductEditorSettings : ISettings
{
    public bool UseMultipleWarehouses { get; set; }
}

public enum AttributeControlType
{
    DropdownList = 1,
    RadioList = 2,
    TextBox = 4
}

public partial class ProductAttribute : BaseEntity
{
    public string Name { get; set; }
}

public partial class ProductAttributeValue : BaseEntity
{
    public int ProductAttributeMappingId { get; set; }
    public string Name { get; set; }
    public int DisplayOrder { get; set; }
    public int AssociatedProductId { get; set; }
    public decimal PriceAdjustment { get; set; }
    public decimal WeightAdjustment { get; set; }
    public decimal Cost { get; set; }
    public bool IsPreSelected { get; set; }
}
