// Stand-in for the shop host's permissions: administrators hold every permission.
using Nop.Core;
using Nop.Services.Customers;

namespace Nop.Services.Security;

public static partial class StandardPermission
{
    public static partial class Orders
    {
        public const string ORDERS_VIEW = "Orders.View";
    }
}

public interface IPermissionService
{
    Task<bool> AuthorizeAsync(string permissionSystemName);
}

public partial class PermissionService : IPermissionService
{
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;

    public PermissionService(IWorkContext workContext, ICustomerService customerService)
    {
        _workContext = workContext;
        _customerService = customerService;
    }

    public virtual async Task<bool> AuthorizeAsync(string permissionSystemName) =>
        await _customerService.IsAdminAsync(await _workContext.GetCurrentCustomerAsync());
}
