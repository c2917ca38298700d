// Stand-in for the shop host's customer service: customers and their roles.
using Nop.Core.Domain.Customers;
using Nop.Data;

namespace Nop.Services.Customers;

public interface ICustomerService
{
    Task<Customer> GetCustomerByIdAsync(int customerId);
    Task<Customer> GetCustomerByGuidAsync(Guid customerGuid);
    Task<Customer> GetCustomerByEmailAsync(string email);
    Task InsertCustomerAsync(Customer customer);
    Task<Customer> GetOrCreateBackgroundTaskUserAsync();
    Task UpdateCustomerAsync(Customer customer);
    Task<CustomerRole> GetCustomerRoleBySystemNameAsync(string systemName);
    Task<IList<CustomerRole>> GetCustomerRolesAsync(Customer customer, bool showHidden = false);
    Task AddCustomerRoleMappingAsync(CustomerCustomerRoleMapping roleMapping);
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

    public virtual Task<Customer> GetCustomerByIdAsync(int customerId) => _customerRepository.GetByIdAsync(customerId);

    public virtual Task<Customer> GetCustomerByGuidAsync(Guid customerGuid) =>
        Task.FromResult(_customerRepository.Table.FirstOrDefault(c => c.CustomerGuid == customerGuid)!);

    public virtual Task<Customer> GetCustomerByEmailAsync(string email)
    {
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
