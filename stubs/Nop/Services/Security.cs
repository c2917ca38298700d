// Stand-in for the shop host's permissions: administrators hold every permission.
using Nop.Core;
using Nop.Services.Customers;
using Nop.Data;

namespace Nop.Services.Security;

public static partial class StandardPermission
{
    public static partial class Orders
    {
        public const string ORDERS_VIEW = "Orders.View";
    }

    public static partial class Catalog
    {
        public const string PRODUCTS_CREATE_EDIT_DELETE = "Catalog.ProductsCreateEditDelete";
        public const string CATEGORIES_CREATE_EDIT_DELETE = "Catalog.CategoriesCreateEditDelete";
    }

    public static partial class Configuration
    {
        public const string MANAGE_PLUGINS = "Configuration.ManagePlugins";
        public const string MANAGE_PAYMENT_METHODS = "Configuration.ManagePaymentMethods";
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

    /// <summary>
    /// The permission name is ignored, so every permission goes to administrators and none to
    /// anyone else; nopCommerce checks the named permission against the current customer's roles.
    /// </summary>
    public virtual async Task<bool> AuthorizeAsync(string permissionSystemName) =>
        await _customerService.IsAdminAsync(await _workContext.GetCurrentCustomerAsync());
}

public interface IAclService
{
    Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, Nop.Core.Domain.Security.IAclSupported;
}

/// <summary>
/// An entity limited to roles is shown to customers in one of those roles only.
/// </summary>
public partial class AclService : IAclService
{
    private readonly IRepository<Nop.Core.Domain.Security.AclRecord> _aclRecordRepository;
    private readonly IWorkContext _workContext;
    private readonly ICustomerService _customerService;

    public AclService(IRepository<Nop.Core.Domain.Security.AclRecord> aclRecordRepository, IWorkContext workContext, ICustomerService customerService)
    {
        _aclRecordRepository = aclRecordRepository;
        _workContext = workContext;
        _customerService = customerService;
    }

    /// <summary>
    /// There is no store-wide switch to turn ACL off here, so an entity limited to roles is checked
    /// against the role records every time; nopCommerce skips the check when its catalog settings
    /// say to ignore ACL.
    /// </summary>
    public virtual async Task<bool> AuthorizeAsync<TEntity>(TEntity entity) where TEntity : BaseEntity, Nop.Core.Domain.Security.IAclSupported
    {
        if (entity == null)
            return false;
        if (!entity.SubjectToAcl)
            return true;
        var roleIds = (await _customerService.GetCustomerRolesAsync(await _workContext.GetCurrentCustomerAsync())).Select(r => r.Id).ToList();
        var entityName = entity.GetType().Name;
        return _aclRecordRepository.Table.Any(r => r.EntityId == entity.Id && r.EntityName == entityName && roleIds.Contains(r.CustomerRoleId));
    }
}

public interface IEncryptionService
{
    string CreateSaltKey(int size);
    string CreatePasswordHash(string password, string saltkey, string passwordFormat);
}

/// <summary>
/// Salts and password hashes as the host keeps them: a random salt in base64 and the hex hash of
/// password + salt with the named algorithm.
/// </summary>
public partial class EncryptionService : IEncryptionService
{
    public virtual string CreateSaltKey(int size) => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(size));

    public virtual string CreatePasswordHash(string password, string saltkey, string passwordFormat)
    {
        var data = System.Text.Encoding.UTF8.GetBytes(string.Concat(password, saltkey));
        var hash = passwordFormat.ToUpperInvariant() switch
        {
            "SHA1" => System.Security.Cryptography.SHA1.HashData(data),
            "SHA256" => System.Security.Cryptography.SHA256.HashData(data),
            "SHA384" => System.Security.Cryptography.SHA384.HashData(data),
            "SHA512" => System.Security.Cryptography.SHA512.HashData(data),
            _ => throw new ArgumentException("Wrong hash algorithm", nameof(passwordFormat))
        };
        return Convert.ToHexString(hash);
    }
}
