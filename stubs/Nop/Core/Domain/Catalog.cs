// Stand-in for the shop host's catalog entities and settings.
using Nop.Core.Configuration;

namespace Nop.Core.Domain.Catalog;

public partial class Product : BaseEntity, Nop.Core.Domain.Seo.ISlugSupported
{
    public string Name { get; set; }
    public string ShortDescription { get; set; }
    public string FullDescription { get; set; }
    public string Sku { get; set; }
    public decimal Price { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
}

public partial class Category : BaseEntity, Nop.Core.Domain.Seo.ISlugSupported
{
    public string Name { get; set; }
    public string Description { get; set; }
    public int ParentCategoryId { get; set; }
    public int PictureId { get; set; }
    public bool Published { get; set; }
    public bool Deleted { get; set; }
    public int DisplayOrder { get; set; }
}

public partial class ProductCategory : BaseEntity
{
    public int ProductId { get; set; }
    public int CategoryId { get; set; }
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
    public int ReservedQuantity { get; set; }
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
