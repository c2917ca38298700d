// Stand-in for the shop host's web framework: controller and view component bases, models,
// widget zones, admin access filter and route providers.
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Services.Customers;

namespace Nop.Web.Framework
{
    public static partial class AreaNames
    {
        public const string ADMIN = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract partial class BaseController : Controller
    {
        /// <summary>
        /// The admin area's access-denied page.
        /// </summary>
        protected virtual IActionResult AccessDeniedView() =>
            RedirectToAction("AccessDenied", "Security", new { area = AreaNames.ADMIN });
    }

    public abstract partial class BasePluginController : BaseController
    {
    }

    /// <summary>
    /// Sets the action's bool parameter to true when the posted form holds a field of the given
    /// name (the "save and continue" button).
    /// </summary>
    public class ParameterBasedOnFormNameAttribute : ActionFilterAttribute
    {
        private readonly string _formKeyName;
        private readonly string _actionParameterName;

        public ParameterBasedOnFormNameAttribute(string formKeyName, string actionParameterName)
        {
            _formKeyName = formKeyName;
            _actionParameterName = actionParameterName;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            context.ActionArguments[_actionParameterName] = context.HttpContext.Request.HasFormContentType &&
                context.HttpContext.Request.Form.Keys.Any(key => key.Equals(_formKeyName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The action answers a form post only when the form holds one of the given fields (the button
    /// that was pressed).
    /// </summary>
    public class FormValueRequiredAttribute : Microsoft.AspNetCore.Mvc.ActionConstraints.ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames) => _submitButtonNames = submitButtonNames;

        public override bool IsValidForRequest(RouteContext routeContext, Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && _submitButtonNames.Any(name => request.Form.Keys.Any(key => key.Equals(name, StringComparison.OrdinalIgnoreCase)));
        }
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract partial class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Models
{
    public partial record BaseNopModel
    {
    }

    public partial record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public partial interface ILocalizedModel
    {
    }

    /// <summary>
    /// A grid's search: the page (from 1) and page size asked for.
    /// </summary>
    public partial record BaseSearchModel : BaseNopModel
    {
        public int Page { get; set; } = 1;
        public int PageSize { get; set; } = 10;

        public void SetGridPageSize(int pageSize = 15) => PageSize = pageSize;
    }

    /// <summary>
    /// One page of a grid's rows, with the counts the grid shows.
    /// </summary>
    public partial record BasePagedListModel<T> : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; } = Enumerable.Empty<T>();
    }

    /// <summary>
    /// A model with texts per language in Locales.
    /// </summary>
    public partial interface ILocalizedModel<TLocalizedModel> : ILocalizedModel
    {
        IList<TLocalizedModel> Locales { get; set; }
    }

    public partial interface ILocalizedLocaleModel
    {
        int LanguageId { get; set; }
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// Names a model property by a locale resource key.
    /// </summary>
    public sealed class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// Admits administrators only: a visitor who is not signed in is sent to sign in, a signed-in
    /// customer without the administrator role gets the access-denied page.
    /// </summary>
    public sealed class AuthorizeAdminAttribute : TypeFilterAttribute
    {
        /// <param name="ignore">True where an action lets everyone in (it overrides the controller's filter)</param>
        public AuthorizeAdminAttribute(bool ignore = false) : base(typeof(AuthorizeAdminFilter))
        {
            IgnoreFilter = ignore;
            Arguments = new object[] { ignore };
        }

        public bool IgnoreFilter { get; }

        private class AuthorizeAdminFilter : IAsyncAuthorizationFilter
        {
            private readonly bool _ignoreFilter;
            private readonly IWorkContext _workContext;
            private readonly ICustomerService _customerService;

            public AuthorizeAdminFilter(bool ignoreFilter, IWorkContext workContext, ICustomerService customerService)
            {
                _ignoreFilter = ignoreFilter;
                _workContext = workContext;
                _customerService = customerService;
            }

            public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
            {
                // The attribute nearest the action decides.
                var nearest = context.ActionDescriptor.FilterDescriptors
                    .Where(f => f.Filter is AuthorizeAdminAttribute).OrderByDescending(f => f.Scope).FirstOrDefault();
                if ((nearest?.Filter as AuthorizeAdminAttribute)?.IgnoreFilter ?? _ignoreFilter)
                    return;
                var customer = await _workContext.GetCurrentCustomerAsync();
                if (await _customerService.IsAdminAsync(customer))
                    return;
                context.Result = await _customerService.IsRegisteredAsync(customer)
                    ? new RedirectToActionResult("AccessDenied", "Security", new { area = AreaNames.ADMIN })
                    : new ChallengeResult();
            }
        }
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);
        int Priority { get; }
    }

    /// <summary>
    /// A route provider's base: the language part of public URLs, empty here since the stand-in
    /// serves every language under the same URLs.
    /// </summary>
    public abstract partial class BaseRouteProvider
    {
        protected string GetLanguageRoutePattern() => string.Empty;
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static partial class AdminWidgetZones
    {
        public static string ProductDetailsBlock => "admin_product_details_block";
        public static string ProductDetailsButtons => "admin_product_details_buttons";
        public static string CategoryDetailsBlock => "admin_category_details_block";
        public static string CategoryDetailsButtons => "admin_category_details_buttons";
        public static string CategoryListButtons => "admin_category_list_buttons";
        public static string OrderDetailsButtons => "admin_order_details_buttons";
        public static string OrderShipmentDetailsButtons => "admin_order_shipment_details_buttons";
        public static string CustomerDetailsBlock => "admin_customer_details_block";
        public static string StoreDetailsBottom => "admin_store_details_bottom";
    }

    public static partial class PublicWidgetZones
    {
        public static string CustomerInfoTop => "customer_info_top";
        public static string HomepageBeforeCategories => "home_page_before_categories";
        public static string MainColumnAfter => "main_column_after";
        public static string ProductDetailsTop => "productdetails_top";
        public static string ProductDetailsBottom => "productdetails_bottom";
        public static string ProductDetailsAfterBreadcrumb => "productdetails_after_breadcrumb";
        public static string OrderDetailsPageTop => "orderdetails_page_top";
        public static string OrderDetailsPageBottom => "orderdetails_page_bottom";
        public static string OrderDetailsBillingAddress => "orderdetails_billing_address";
        public static string CheckoutCompletedTop => "checkout_completed_top";
        public static string CheckoutCompletedBottom => "checkout_completed_bottom";
        public static string HeaderLinksBefore => "header_links_before";
        public static string HeaderSelectors => "header_selectors";
        public static string Footer => "footer";
    }
}

namespace Nop.Web.Models.Catalog
{
    public partial record ProductDetailsModel : Nop.Web.Framework.Models.BaseNopEntityModel
    {
        public string Name { get; set; }
        public string ShortDescription { get; set; }
        public string FullDescription { get; set; }
        public string Price { get; set; }
    }
}

namespace Nop.Web.Controllers
{
    public abstract partial class BasePublicController : Nop.Web.Framework.Controllers.BaseController
    {
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static partial class PagedListExtensions
    {
        public static Nop.Core.IPagedList<T> ToPagedList<T>(this IList<T> list, BaseSearchModel searchModel) =>
            new Nop.Core.PagedList<T>(list, Math.Max(searchModel.Page - 1, 0), searchModel.PageSize);

        /// <summary>
        /// Fills the grid model with the rows the function gives for the page of objects.
        /// </summary>
        public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel,
            BaseSearchModel searchModel, Nop.Core.IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel>
        {
            var data = new List<TModel>();
            await foreach (var item in dataFillFunction())
                data.Add(item);
            listModel.Data = data;
            return listModel;
        }
    }
}
