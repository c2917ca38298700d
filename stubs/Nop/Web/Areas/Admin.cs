// Stand-in for the shop host's admin area base controller.
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// Every admin page: the Admin area, administrators only, antiforgery checked on posts.
    /// </summary>
    [Area(AreaNames.ADMIN)]
    [AuthorizeAdmin]
    [AutoValidateAntiforgeryToken]
    public abstract partial class BaseAdminController : BaseController
    {
    }
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
    /// <summary>
    /// The product on the admin product edit page; admin widgets of that page receive it.
    /// </summary>
    public partial record ProductModel : global::Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public string Sku { get; set; }
        public decimal Price { get; set; }
        public bool Published { get; set; }
    }

    public partial record ProductPictureSearchModel : global::Nop.Web.Framework.Models.BaseSearchModel
    {
        public int ProductId { get; set; }
    }

    /// <summary>
    /// The category on the admin category edit page; admin widgets of that page receive it.
    /// </summary>
    public partial record CategoryModel : global::Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int ParentCategoryId { get; set; }
        public int PictureId { get; set; }
        public bool Published { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Customers
{
    /// <summary>
    /// The customer on the admin customer edit page; admin widgets of that page receive it.
    /// </summary>
    public partial record CustomerModel : global::Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string Email { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Orders
{
    /// <summary>
    /// The order on the admin order page; admin widgets of that page receive it.
    /// </summary>
    public partial record OrderModel : global::Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string CustomOrderNumber { get; set; }
        public int CustomerId { get; set; }
    }

    /// <summary>
    /// A shipment on the admin shipment pages; admin widgets of those pages receive it.
    /// </summary>
    public partial record ShipmentModel : global::Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public int OrderId { get; set; }
        public string TrackingNumber { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Shipping
{
    public partial record ShippingMethodSearchModel : global::Nop.Web.Framework.Models.BaseSearchModel
    {
    }

    public partial record DeliveryDateSearchModel : global::Nop.Web.Framework.Models.BaseSearchModel
    {
    }

    /// <summary>
    /// The admin page of delivery dates and product availability ranges.
    /// </summary>
    public partial record DatesRangesSearchModel : global::Nop.Web.Framework.Models.BaseSearchModel
    {
        public DeliveryDateSearchModel DeliveryDateSearchModel { get; set; } = new();
    }
}

namespace Nop.Web.Areas.Admin.Factories
{
    using Nop.Web.Areas.Admin.Models.Shipping;

    public partial interface IShippingModelFactory
    {
        Task<DatesRangesSearchModel> PrepareDatesRangesSearchModelAsync(DatesRangesSearchModel searchModel);
        Task<ShippingMethodSearchModel> PrepareShippingMethodSearchModelAsync(ShippingMethodSearchModel searchModel);
    }

    /// <summary>
    /// Prepares the admin shipping pages' search models: the grids' page size.
    /// </summary>
    public partial class ShippingModelFactory : IShippingModelFactory
    {
        public virtual Task<DatesRangesSearchModel> PrepareDatesRangesSearchModelAsync(DatesRangesSearchModel searchModel)
        {
            ArgumentNullException.ThrowIfNull(searchModel);
            searchModel.DeliveryDateSearchModel.SetGridPageSize();
            return Task.FromResult(searchModel);
        }

        public virtual Task<ShippingMethodSearchModel> PrepareShippingMethodSearchModelAsync(ShippingMethodSearchModel searchModel)
        {
            ArgumentNullException.ThrowIfNull(searchModel);
            searchModel.SetGridPageSize();
            return Task.FromResult(searchModel);
        }
    }
}
