// Stand-in for the shop host's generic attributes: values stored against any entity.
using Nop.Core;
using Nop.Core.Domain.Common;
using Nop.Data;

namespace Nop.Services.Common;

/// <summary>
/// A plugin of the miscellaneous kind.
/// </summary>
public partial interface IMiscPlugin : Nop.Services.Plugins.IPlugin
{
}

public interface IGenericAttributeService
{
    Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default!);
    Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
}

public partial class GenericAttributeService : IGenericAttributeService
{
    private readonly IRepository<GenericAttribute> _genericAttributeRepository;

    public GenericAttributeService(IRepository<GenericAttribute> genericAttributeRepository)
    {
        _genericAttributeRepository = genericAttributeRepository;
    }

    private GenericAttribute? Find(BaseEntity entity, string key, int storeId)
    {
        var keyGroup = entity.GetType().Name;
        return _genericAttributeRepository.Table.FirstOrDefault(a => a.EntityId == entity.Id && a.KeyGroup == keyGroup &&
            a.StoreId == storeId && string.Equals(a.Key, key, StringComparison.InvariantCultureIgnoreCase));
    }

    public virtual Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default!)
    {
        var attribute = Find(entity, key, storeId);
        return Task.FromResult(attribute == null || string.IsNullOrEmpty(attribute.Value)
            ? defaultValue
            : CommonHelper.To<TPropType>(attribute.Value));
    }

    public virtual async Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
    {
        var valueStr = CommonHelper.ConvertToString(value);
        var attribute = Find(entity, key, storeId);
        if (attribute != null)
        {
            // A blank value removes the attribute.
            if (string.IsNullOrWhiteSpace(valueStr))
                await _genericAttributeRepository.DeleteAsync(attribute);
            else
            {
                attribute.Value = valueStr;
                attribute.CreatedOrUpdatedDateUTC = DateTime.UtcNow;
                await _genericAttributeRepository.UpdateAsync(attribute);
            }
        }
        else if (!string.IsNullOrWhiteSpace(valueStr))
        {
            await _genericAttributeRepository.InsertAsync(new GenericAttribute
            {
                EntityId = entity.Id,
                KeyGroup = entity.GetType().Name,
                Key = key,
                Value = valueStr,
                StoreId = storeId,
                CreatedOrUpdatedDateUTC = DateTime.UtcNow
            });
        }
    }
}

public interface IAddressService
{
    Task<Address> GetAddressByIdAsync(int addressId);
    Task InsertAddressAsync(Address address);
    Task<bool> IsAddressValidAsync(Address address);
}

public partial class AddressService : IAddressService
{
    private readonly IRepository<Address> _addressRepository;

    public AddressService(IRepository<Address> addressRepository)
    {
        _addressRepository = addressRepository;
    }

    public virtual Task<Address> GetAddressByIdAsync(int addressId) => _addressRepository.GetByIdAsync(addressId);

    /// <summary>
    /// Only CreatedOnUtc is filled in here; the host's version also turns a zero country or state
    /// id into null before the insert.
    /// </summary>
    public virtual Task InsertAddressAsync(Address address)
    {
        if (address.CreatedOnUtc == default)
            address.CreatedOnUtc = DateTime.UtcNow;
        return _addressRepository.InsertAsync(address);
    }

    /// <summary>
    /// An address can be shipped to when it has a name, street, city, postal code and country.
    /// </summary>
    public virtual Task<bool> IsAddressValidAsync(Address address) => Task.FromResult(address != null &&
        !string.IsNullOrWhiteSpace(address.FirstName) && !string.IsNullOrWhiteSpace(address.LastName) &&
        !string.IsNullOrWhiteSpace(address.Address1) && !string.IsNullOrWhiteSpace(address.City) &&
        !string.IsNullOrWhiteSpace(address.ZipPostalCode) && address.CountryId > 0);
}
