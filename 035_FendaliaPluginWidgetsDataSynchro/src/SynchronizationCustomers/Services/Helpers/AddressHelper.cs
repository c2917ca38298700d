/*
 * UpdateAddresses drives the customer flow: it gets or creates the billing address and, unless the
 * customer is OZ, the delivery address. It maps both to the customer, sets them as the defaults,
 * then shares the child's delivery addresses with the parent. Address identity rests on exact
 * equality of the "Address Type" attribute XML from AddressAttributeHelper, so every lookup and
 * delete builds that XML the same way. The cleanup methods get their candidates from
 * GetTypedAddressesAsync, which keeps out untyped addresses and any address an order uses.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Enums;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Data;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;

/// <summary>
/// Keeps the synchronized customers' addresses: each carries the "Address Type" attribute
/// (Billing or Delivery), and an address with the same fields and type is reused rather than
/// created again. Problems are written to the log builder, not thrown.
/// </summary>
internal sealed class AddressHelper
{
    private readonly IRepository<Address> _addressRepository;
    private readonly IRepository<CustomerAddressMapping> _customerAddressMappingRepository;
    private readonly IRepository<Customer> _customerRepository;
    private readonly IRepository<CustomerExtender> _customerExtenderRepository;
    /// <summary>
    /// Read only to keep addresses that orders reference from being deleted.
    /// </summary>
    private readonly IRepository<Order> _orderRepository;
    private readonly AddressAttributeHelper _addressAttributeHelper;
    private readonly CountryHelper _countryHelper;

    public AddressHelper(
        IRepository<Address> addressRepository,
        IRepository<CustomerAddressMapping> customerAddressMappingRepository,
        IRepository<Customer> customerRepository,
        IRepository<CustomerExtender> customerExtenderRepository,
        IRepository<Order> orderRepository,
        AddressAttributeHelper addressAttributeHelper,
        CountryHelper countryHelper)
    {
        _addressRepository = addressRepository;
        _customerAddressMappingRepository = customerAddressMappingRepository;
        _customerRepository = customerRepository;
        _customerExtenderRepository = customerExtenderRepository;
        _orderRepository = orderRepository;
        _addressAttributeHelper = addressAttributeHelper;
        _countryHelper = countryHelper;
    }

    /// <summary>
    /// Returns the stored address with these fields and type, or a new one. Without an address a
    /// delivery address is taken from the customer's shipping fields. Returns null when there is
    /// no street and city to store.
    /// </summary>
    public async Task<Address?> GetOrCreateAddress(CustomerDTO customerDTO, AddressDTO? addressDTO, AddressType addressType, StringBuilder log)
    {
        // Only delivery falls back to the customer's shipping fields; a billing call with no
        // address ends at the next check and logs.
        if (addressDTO == null && addressType == AddressType.Delivery)
            addressDTO = new AddressDTO(customerDTO.ShippingStreet, customerDTO.ShippingCity, customerDTO.ShippingZipCode,
                customerDTO.ShippingCountryCode, customerDTO.ShippingCountryName, customerDTO.StateProvince, customerDTO.Region);

        // The null-conditional makes a null addressDTO count as having no street, and the
        // short-circuit keeps addressDTO.City from being read on null.
        if (string.IsNullOrWhiteSpace(addressDTO?.Street) || string.IsNullOrWhiteSpace(addressDTO.City))
        {
            log.AppendLine($"{addressType} address of customer {customerDTO.ID} has no street or city.");
            return null;
        }

        try
        {
            // A country or state id of 0 is stored and matched as null through NullIfZero.
            var countryId = await _countryHelper.GetCountryIdAsync(addressDTO.CountryCode, log);
            var stateProvinceId = await _countryHelper.GetStateProvinceIdAsync(addressDTO.StateProvince, countryId, log);
            var customAttributes = _addressAttributeHelper.GenerateAddressAttributeXml("Address Type", () => addressType.ToString());

            // The match compares street, city, zip, country, type XML, company and email only;
            // names, phone and state are not compared, so an address that differs only in phone is
            // reused unchanged.
            var address = _addressRepository.Table.FirstOrDefault(a => a.Address1 == addressDTO.Street && a.City == addressDTO.City
                && a.ZipPostalCode == addressDTO.ZipCode && a.CountryId == NullIfZero(countryId) && a.CustomAttributes == customAttributes
                && a.Company == customerDTO.Name && a.Email == customerDTO.Email);
            if (address != null)
                return address;

            // A new address is only inserted here; mapping it to a customer is left to the caller.
            address = new Address
            {
                FirstName = customerDTO.FirstName,
                LastName = customerDTO.LastName,
                Email = customerDTO.Email,
                Company = customerDTO.Name,
                PhoneNumber = customerDTO.PhoneNumber,
                Address1 = addressDTO.Street,
                City = addressDTO.City,
                ZipPostalCode = addressDTO.ZipCode,
                CountryId = NullIfZero(countryId),
                StateProvinceId = NullIfZero(stateProvinceId),
                CustomAttributes = customAttributes,
                CreatedOnUtc = DateTime.UtcNow
            };
            await _addressRepository.InsertAsync(address);
            return address;
        }
        catch (Exception ex)
        {
            log.AppendLine($"Error creating {addressType} address of customer {customerDTO.ID}: {ex.Message}");
            return null;
        }
    }

    public async Task MapCustomerAddress(int customerId, int addressId)
    {
        // Checking first keeps at most one mapping per customer and address pair, so repeated
        // calls do nothing.
        if (!_customerAddressMappingRepository.Table.Any(m => m.CustomerId == customerId && m.AddressId == addressId))
            await _customerAddressMappingRepository.InsertAsync(new CustomerAddressMapping { CustomerId = customerId, AddressId = addressId });
    }

    /// <summary>
    /// A subordinate customer's delivery addresses are also mapped to its parent customer, so the
    /// parent can ship to them.
    /// </summary>
    public async Task MapParentCustomerDeliveryAddress(CustomerDTO customerDTO, StringBuilder log)
    {
        if (string.IsNullOrEmpty(customerDTO.ParentID))
            return;

        // All extenders are loaded so ids can be compared case-insensitively in memory; for
        // example, "c-01" matches "C-01".
        var extenders = _customerExtenderRepository.Table.ToList();
        var parent = extenders.FirstOrDefault(e => string.Equals(e.ExternalID, customerDTO.ParentID, StringComparison.InvariantCultureIgnoreCase));
        var child = extenders.FirstOrDefault(e => string.Equals(e.ExternalID, customerDTO.ID, StringComparison.InvariantCultureIgnoreCase));
        if (parent == null || child == null)
        {
            log.AppendLine($"Parent customer {customerDTO.ParentID} of customer {customerDTO.ID} was not found.");
            return;
        }

        // Only the child's delivery-typed addresses are copied, and MapCustomerAddress skips those
        // the parent already has.
        foreach (var address in await GetCustomerAddressesAsync(child.NOPCCustomerID, AddressType.Delivery))
            await MapCustomerAddress(parent.NOPCCustomerID, address.Id);
    }

    /// <summary>
    /// Deletes the typed addresses that no customer is mapped to and no order uses.
    /// </summary>
    public async Task DeleteAllUnusedAddresses(StringBuilder log)
    {
        // A mapping to any customer counts as use; order addresses were already left out by
        // GetTypedAddressesAsync.
        var usedAddressIds = _customerAddressMappingRepository.Table.Select(m => m.AddressId).ToHashSet();
        var unused = (await GetTypedAddressesAsync()).Where(a => !usedAddressIds.Contains(a.Id)).ToList();
        await DeleteAddressesAsync(unused);
        log.AppendLine($"Deleted {unused.Count} unused addresses.");
    }

    /// <summary>
    /// Deletes the addresses of the given type that match none of the sent addresses.
    /// </summary>
    public async Task Delete(IEnumerable<AddressDTO> addressDTOs, AddressType addressType, StringBuilder log)
    {
        var customAttributes = _addressAttributeHelper.GenerateAddressAttributeXml("Address Type", () => addressType.ToString());
        // Matching uses only street, city and zip, as exact case-sensitive tuples across all sent
        // entries. Example: sending ("Main 1", "Brno", "60200") keeps every address of this type
        // with those three values, whichever customer owns it.
        var sent = addressDTOs.Select(a => (a.Street, a.City, a.ZipCode)).ToHashSet();
        var toDelete = (await GetTypedAddressesAsync())
            .Where(a => a.CustomAttributes == customAttributes && !sent.Contains((a.Address1, a.City, a.ZipPostalCode)))
            .ToList();

        // Mappings are removed before their addresses, so no mapping is left pointing at a deleted
        // row.
        foreach (var address in toDelete)
            foreach (var mapping in _customerAddressMappingRepository.Table.Where(m => m.AddressId == address.Id).ToList())
                await _customerAddressMappingRepository.DeleteAsync(mapping);
        await DeleteAddressesAsync(toDelete);
        log.AppendLine($"Deleted {toDelete.Count} {addressType} addresses that were not sent.");
    }

    /// <summary>
    /// Maps the customer's billing and delivery address again after its mappings were removed and
    /// makes them the customer's default addresses.
    /// </summary>
    public async Task UpdateAddresses(int customerId, CustomerDTO customerDTO, StringBuilder log)
    {
        var billingAddress = await GetOrCreateAddress(customerDTO, new AddressDTO(customerDTO.BillingStreet, customerDTO.BillingCity,
            customerDTO.BillingZipCode, customerDTO.BillingCountryCode, customerDTO.BillingCountryName, customerDTO.StateProvince, customerDTO.Region),
            AddressType.Billing, log);
        // IsOZ true skips the delivery address; false or null creates one from the shipping
        // fields.
        var shippingAddress = customerDTO.IsOZ == true ? null : await GetOrCreateAddress(customerDTO, null, AddressType.Delivery, log);

        // The addresses already exist at this point, so if the customer is missing they stay
        // unmapped until DeleteAllUnusedAddresses removes them.
        var customer = await _customerRepository.GetByIdAsync(customerId);
        if (customer == null)
        {
            log.AppendLine($"Customer {customerId} was not found for the address update.");
            return;
        }

        if (billingAddress != null)
            await MapCustomerAddress(customerId, billingAddress.Id);
        if (shippingAddress != null)
            await MapCustomerAddress(customerId, shippingAddress.Id);

        // An address that could not be built leaves the previous default in place instead of
        // clearing it.
        customer.BillingAddressId = billingAddress?.Id ?? customer.BillingAddressId;
        customer.ShippingAddressId = shippingAddress?.Id ?? customer.ShippingAddressId;
        await _customerRepository.UpdateAsync(customer);
        // This runs after the mappings above, so a delivery address just mapped to the child is
        // shared with the parent.
        await MapParentCustomerDeliveryAddress(customerDTO, log);
    }

    private async Task<IList<Address>> GetCustomerAddressesAsync(int customerId, AddressType addressType)
    {
        var customAttributes = _addressAttributeHelper.GenerateAddressAttributeXml("Address Type", () => addressType.ToString());
        // The ids are loaded into a list first so the address query can filter on them.
        var addressIds = _customerAddressMappingRepository.Table.Where(m => m.CustomerId == customerId).Select(m => m.AddressId).ToList();
        return await _addressRepository.GetAllAsync(query => query.Where(a => addressIds.Contains(a.Id) && a.CustomAttributes == customAttributes));
    }

    /// <summary>
    /// The addresses that carry an address type and that no order uses.
    /// </summary>
    private async Task<IList<Address>> GetTypedAddressesAsync()
    {
        var billing = _addressAttributeHelper.GenerateAddressAttributeXml("Address Type", () => nameof(AddressType.Billing));
        var delivery = _addressAttributeHelper.GenerateAddressAttributeXml("Address Type", () => nameof(AddressType.Delivery));
        // A missing shipping address adds 0 to the set, which keeps the element type int.
        var orderAddressIds = _orderRepository.Table.SelectMany(o => new[] { o.BillingAddressId, o.ShippingAddressId ?? 0 }).ToHashSet();
        // Only exact Billing or Delivery XML qualifies, so addresses without the type attribute
        // are never deleted by this helper.
        return await _addressRepository.GetAllAsync(query => query.Where(a =>
            (a.CustomAttributes == billing || a.CustomAttributes == delivery) && !orderAddressIds.Contains(a.Id)));
    }

    private async Task DeleteAddressesAsync(IEnumerable<Address> addresses)
    {
        // Addresses are deleted one at a time; if one delete fails, the earlier deletes stay done.
        foreach (var address in addresses)
            await _addressRepository.DeleteAsync(address);
    }

    /// <summary>
    /// Example: 0 becomes null and 5 stays 5.
    /// </summary>
    private static int? NullIfZero(int id) => id == 0 ? null : id;
}
