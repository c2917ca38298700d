// Stand-in for the shop host's customer service: customers and their roles.
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

public interface ICustomerService
{
    Task<IPagedList<Customer>> GetAllCustomersAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null, int affiliateId = 0, int vendorId = 0,
        int[]? customerRoleIds = null, string? email = null, string? username = null, string? firstName = null, string? lastName = null,
        int dayOfBirth = 0, int monthOfBirth = 0, string? company = null, string? phone = null, string? zipPostalCode = null, string? ipAddress = null,
        int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false);
    Task<bool> IsGuestAsync(Customer customer, bool onlyActiveCustomerRoles = true);
    Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false);
    Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId);
    Task InsertCustomerRoleAsync(CustomerRole customerRole);
    Task DeleteCustomerRoleAsync(CustomerRole customerRole);
    Task<Customer> GetCustomerByIdAsync(int customerId);
    Task<Customer> GetCustomerByGuidAsync(Guid customerGuid);
    Task<Customer> GetCustomerByEmailAsync(string email);
    Task InsertCustomerAsync(Customer customer);
    Task<Customer> GetOrCreateBackgroundTaskUserAsync();
    Task UpdateCustomerAsync(Customer customer);
    Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
    Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false);
    Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);
    Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role);
    Task<IList<Nop.Core.Domain.Common.Address>> GetAddressesByCustomerIdAsync(int customerId);
    Task InsertCustomerAddressAsync(Customer customer, Nop.Core.Domain.Common.Address address);
    Task<bool> IsAdminAsync(Customer customer, bool onlyActiveCustomerRoles = true);
    Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true);
}

public partial class CustomerService : ICustomerService
{
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerRole> _customerRoleRepository;
    private readonly IRepository<CustomerCustomerRoleMapping> _customerCustomerRoleMappingRepository;
    private readonly IRepository<CustomerAddressMapping> _customerAddressMappingRepository;
    private readonly IRepository<Nop.Core.Domain.Common.Address> _addressRepository;

    public CustomerService(IRepository<Customer> customerRepository,
        IRepository<CustomerRole> customerRoleRepository,
        IRepository<CustomerCustomerRoleMapping> customerCustomerRoleMappingRepository,
        IRepository<CustomerAddressMapping> customerAddressMappingRepository,
        IRepository<Nop.Core.Domain.Common.Address> addressRepository)
    {
        _customerAddressMappingRepository = customerAddressMappingRepository;
        _addressRepository = addressRepository;
        _customerRepository = customerRepository;
        _customerRoleRepository = customerRoleRepository;
        _customerCustomerRoleMappingRepository = customerCustomerRoleMappingRepository;
    }

    /// <summary>
    /// The customers that are not deleted, newest first, filtered by the given fields.
    /// </summary>
    public virtual Task<IPagedList<Customer>> GetAllCustomersAsync(DateTime? createdFromUtc = null, DateTime? createdToUtc = null, int affiliateId = 0, int vendorId = 0,
        int[]? customerRoleIds = null, string? email = null, string? username = null, string? firstName = null, string? lastName = null,
        int dayOfBirth = 0, int monthOfBirth = 0, string? company = null, string? phone = null, string? zipPostalCode = null, string? ipAddress = null,
        int pageIndex = 0, int pageSize = int.MaxValue, bool getOnlyTotalCount = false)
    {
        // affiliateId, vendorId, dayOfBirth, monthOfBirth, zipPostalCode and ipAddress are ignored
        // in this stub; the host filters on them as well.
        var inRoles = customerRoleIds?.Length > 0
            ? _customerCustomerRoleMappingRepository.Table.Where(m => customerRoleIds.Contains(m.CustomerRoleId)).Select(m => m.CustomerId).ToHashSet()
            : null;
        bool Has(string? value, string? wanted) => string.IsNullOrWhiteSpace(wanted) || value?.Contains(wanted.Trim(), StringComparison.InvariantCultureIgnoreCase) == true;
        var customers = _customerRepository.Table.Where(c => !c.Deleted).AsEnumerable()
            .Where(c => (createdFromUtc == null || c.CreatedOnUtc >= createdFromUtc) && (createdToUtc == null || c.CreatedOnUtc <= createdToUtc))
            .Where(c => inRoles == null || inRoles.Contains(c.Id))
            .Where(c => Has(c.Email, email) && Has(c.Username, username) && Has(c.FirstName, firstName) && Has(c.LastName, lastName) && Has(c.Company, company) && Has(c.Phone, phone))
            .OrderByDescending(c => c.CreatedOnUtc).ThenByDescending(c => c.Id).ToList();
        return Task.FromResult<IPagedList<Customer>>(new PagedList<Customer>(getOnlyTotalCount ? new List<Customer>() : customers, pageIndex, pageSize,
            getOnlyTotalCount ? customers.Count : null));
    }

    public virtual Task<bool> IsGuestAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
        IsInCustomerRoleAsync(customer, NopCustomerDefaults.GuestsRoleName, onlyActiveCustomerRoles);

    public virtual Task<IList<CustomerRole>> GetAllCustomerRolesAsync(bool showHidden = false) =>
        _customerRoleRepository.GetAllAsync(query => query.Where(r => showHidden || r.Active).OrderBy(r => r.Name));

    public virtual Task<CustomerRole> GetCustomerRoleByIdAsync(int customerRoleId) => _customerRoleRepository.GetByIdAsync(customerRoleId);

    public virtual Task InsertCustomerRoleAsync(CustomerRole customerRole) => _customerRoleRepository.InsertAsync(customerRole);

    public virtual Task DeleteCustomerRoleAsync(CustomerRole customerRole) => _customerRoleRepository.DeleteAsync(customerRole);

    public virtual Task<Customer> GetCustomerByIdAsync(int customerId) => _customerRepository.GetByIdAsync(customerId);

    public virtual Task<Customer> GetCustomerByGuidAsync(Guid customerGuid) =>
        Task.FromResult(_customerRepository.Table.FirstOrDefault(c => c.CustomerGuid == customerGuid)!);

    public virtual Task<Customer> GetCustomerByEmailAsync(string email)
    {
        // A blank email becomes an empty string and is matched against stored emails here; the
        // host returns null for a blank email.
        email = email?.Trim() ?? string.Empty;
        return Task.FromResult(_customerRepository.Table.FirstOrDefault(c => !c.Deleted &&
            string.Equals(c.Email, email, StringComparison.InvariantCultureIgnoreCase))!);
    }

    public virtual Task InsertCustomerAsync(Customer customer) => _customerRepository.InsertAsync(customer);

    public virtual async Task<Customer> GetOrCreateBackgroundTaskUserAsync()
    {
        var customer = _customerRepository.Table.FirstOrDefault(c => c.IsSystemAccount && c.SystemName == NopCustomerDefaults.BackgroundTaskCustomerName);
        if (customer != null)
            return customer;
        // No role is mapped to the new account here, so IsGuestAsync is false for it; the host's
        // version also gives it the guests role.
        customer = new Customer
        {
            CustomerGuid = Guid.NewGuid(), Email = "builtin@background-task-record.com", Active = true, IsSystemAccount = true,
            SystemName = NopCustomerDefaults.BackgroundTaskCustomerName, CreatedOnUtc = DateTime.UtcNow
        };
        await _customerRepository.InsertAsync(customer);
        return customer;
    }

    public virtual Task UpdateCustomerAsync(Customer customer) => _customerRepository.UpdateAsync(customer);

    public virtual Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName) =>
        Task.FromResult(_customerRoleRepository.Table.FirstOrDefault(r => r.SystemName == systemName)!);

    public virtual Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false)
    {
        var roleIds = _customerCustomerRoleMappingRepository.Table
            .Where(m => m.CustomerId == customer.Id).Select(m => m.CustomerRoleId).ToList();
        return _customerRoleRepository.GetAllAsync(query => query.Where(r => roleIds.Contains(r.Id) && (showHidden || r.Active)));
    }

    public virtual Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping) =>
        _customerCustomerRoleMappingRepository.InsertAsync(roleMapping);

    public virtual async Task RemoveCustomerRoleMappingAsync(Customer customer, CustomerRole role)
    {
        foreach (var mapping in _customerCustomerRoleMappingRepository.Table.Where(m => m.CustomerId == customer.Id && m.CustomerRoleId == role.Id).ToList())
            await _customerCustomerRoleMappingRepository.DeleteAsync(mapping);
    }

    public virtual Task<IList<Nop.Core.Domain.Common.Address>> GetAddressesByCustomerIdAsync(int customerId)
    {
        var ids = _customerAddressMappingRepository.Table.Where(m => m.CustomerId == customerId).Select(m => m.AddressId).ToList();
        return _addressRepository.GetAllAsync(query => query.Where(a => ids.Contains(a.Id)).OrderBy(a => a.Id));
    }

    public virtual async Task InsertCustomerAddressAsync(Customer customer, Nop.Core.Domain.Common.Address address)
    {
        if (!_customerAddressMappingRepository.Table.Any(m => m.CustomerId == customer.Id && m.AddressId == address.Id))
            await _customerAddressMappingRepository.InsertAsync(new CustomerAddressMapping { CustomerId = customer.Id, AddressId = address.Id });
    }

    protected virtual async Task<bool> IsInCustomerRoleAsync(Customer customer, string roleSystemName, bool onlyActiveCustomerRoles = true)
    {
        // A null customer gives false here; the host's version throws ArgumentNullException.
        if (customer == null)
            return false;
        var roles = await GetCustomerRolesAsync(customer, !onlyActiveCustomerRoles);
        return roles.Any(r => r.SystemName == roleSystemName);
    }

    public virtual Task<bool> IsAdminAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
        IsInCustomerRoleAsync(customer, NopCustomerDefaults.AdministratorsRoleName, onlyActiveCustomerRoles);

    public virtual Task<bool> IsRegisteredAsync(Customer customer, bool onlyActiveCustomerRoles = true) =>
        IsInCustomerRoleAsync(customer, NopCustomerDefaults.RegisteredRoleName, onlyActiveCustomerRoles);
}

public partial class ChangePasswordRequest
{
    public ChangePasswordRequest(string email, bool validateRequest, PasswordFormat newPasswordFormat, string newPassword, string? oldPassword = "")
    {
        Email = email;
        ValidateRequest = validateRequest;
        NewPasswordFormat = newPasswordFormat;
        NewPassword = newPassword;
        OldPassword = oldPassword;
    }

    public string Email { get; set; }
    public bool ValidateRequest { get; set; }
    public PasswordFormat NewPasswordFormat { get; set; }
    public string NewPassword { get; set; }
    public string? OldPassword { get; set; }
}

public partial class ChangePasswordResult
{
    public IList<string> Errors { get; } = new List<string>();
    public bool Success => Errors.Count == 0;
    public void AddError(string error) => Errors.Add(error);
}

public interface ICustomerRegistrationService
{
    Task<CustomerLoginResults> ValidateCustomerAsync(string usernameOrEmail, string password);
    Task<ChangePasswordResult> ChangePasswordAsync(ChangePasswordRequest request);
}

/// <summary>
/// Sign-in checks and password changes; the latest CustomerPassword row counts, kept as given or
/// hashed with its salt.
/// </summary>
public partial class CustomerRegistrationService : ICustomerRegistrationService
{
    private readonly ICustomerService _customerService;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerPassword> _passwordRepository;
    private readonly Nop.Services.Security.IEncryptionService _encryptionService;
    private readonly CustomerSettings _customerSettings;

    public CustomerRegistrationService(ICustomerService customerService, IRepository<Customer> customerRepository, IRepository<CustomerPassword> passwordRepository,
        Nop.Services.Security.IEncryptionService encryptionService, CustomerSettings customerSettings)
    {
        _encryptionService = encryptionService;
        _customerSettings = customerSettings;
        _customerService = customerService;
        _customerRepository = customerRepository;
        _passwordRepository = passwordRepository;
    }

    protected virtual bool PasswordsMatch(Customer customer, string? enteredPassword)
    {
        var current = _passwordRepository.Table.Where(p => p.CustomerId == customer.Id).OrderByDescending(p => p.Id).FirstOrDefault();
        if (current == null || enteredPassword == null)
            return false;
        // Only Hashed is treated specially here, so an Encrypted password is compared as it is
        // stored; the host decrypts Encrypted passwords before comparing.
        return current.PasswordFormat == PasswordFormat.Hashed
            ? _encryptionService.CreatePasswordHash(enteredPassword, current.PasswordSalt, _customerSettings.HashedPasswordFormat) == current.Password
            : current.Password == enteredPassword;
    }

    public virtual async Task<CustomerLoginResults> ValidateCustomerAsync(string usernameOrEmail, string password)
    {
        // Unlike the host, this stub ignores the username-or-email setting and tries email first,
        // then username, on every call. It also keeps no lockout or failed-attempt count and
        // records no login date.
        var customer = _customerRepository.Table.FirstOrDefault(c => string.Equals(c.Email, usernameOrEmail, StringComparison.InvariantCultureIgnoreCase))
                       ?? _customerRepository.Table.FirstOrDefault(c => string.Equals(c.Username, usernameOrEmail, StringComparison.InvariantCultureIgnoreCase));
        if (customer == null)
            return CustomerLoginResults.CustomerNotExist;
        if (customer.Deleted)
            return CustomerLoginResults.Deleted;
        if (!customer.Active)
            return CustomerLoginResults.NotActive;
        if (!await _customerService.IsRegisteredAsync(customer))
            return CustomerLoginResults.NotRegistered;
        return PasswordsMatch(customer, password) ? CustomerLoginResults.Successful : CustomerLoginResults.WrongPassword;
    }

    public virtual async Task<ChangePasswordResult> ChangePasswordAsync(ChangePasswordRequest request)
    {
        var result = new ChangePasswordResult();
        if (string.IsNullOrWhiteSpace(request.Email))
            result.AddError("Email is not entered");
        if (string.IsNullOrWhiteSpace(request.NewPassword))
            result.AddError("Password is not entered");
        if (!result.Success)
            return result;
        var customer = await _customerService.GetCustomerByEmailAsync(request.Email);
        if (customer == null)
        {
            result.AddError("The specified email could not be found");
            return result;
        }
        if (request.ValidateRequest && !PasswordsMatch(customer, request.OldPassword))
        {
            result.AddError("Old password doesn't match");
            return result;
        }
        var password = new CustomerPassword { CustomerId = customer.Id, Password = request.NewPassword, PasswordFormat = request.NewPasswordFormat, CreatedOnUtc = DateTime.UtcNow };
        // Only Hashed is transformed here, so a password asked for as Encrypted is stored as
        // given, whereas the host encrypts it.
        if (request.NewPasswordFormat == PasswordFormat.Hashed)
        {
            password.PasswordSalt = _encryptionService.CreateSaltKey(5);
            password.Password = _encryptionService.CreatePasswordHash(request.NewPassword, password.PasswordSalt, _customerSettings.HashedPasswordFormat);
        }
        await _passwordRepository.InsertAsync(password);
        return result;
    }
}
