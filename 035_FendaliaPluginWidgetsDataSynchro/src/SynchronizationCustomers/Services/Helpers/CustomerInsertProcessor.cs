/*
 * Creates nopCommerce customers, with their addresses, extender link, password and role, for
 * incoming customer and OZ records that have no extender row yet. InsertCustomers merges and
 * orders the records, skips any whose external ID already has an extender, and calls
 * InsertCustomer for the rest. InsertCustomer resolves addresses through AddressHelper, inserts
 * the Customer row via CreateNopCommerceCustomer, and then attaches everything else to the new
 * customer ID. Every step writes into one StringBuilder owned by the processor. Errors are logged
 * there and not thrown to the caller, so the returned text is the only record of what failed.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Enums;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Security;
using System.Diagnostics;
using System.Text;
using System.Text.Json;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;

internal sealed class CustomerInsertProcessor
{
    #region Ctr

    public CustomerInsertProcessor(
        IRepository<CustomerExtender> customerExtenderRepository,
        IRepository<Customer> customerRepository,
        IRepository<CustomerPassword> customerPasswordRepository,
        CustomerSettings customerSettings,
        ICustomerService customerService,
        IEncryptionService encryptionService,
        AddressHelper addressHelper,
        CountryHelper countryHelper)
    {
        _customerExtenderRepository = customerExtenderRepository;
        _customerRepository = customerRepository;
        _customerPasswordRepository = customerPasswordRepository;
        _customerSettings = customerSettings;
        _customerService = customerService;
        _encryptionService = encryptionService;
        _addressHelper = addressHelper;
        _countryHelper = countryHelper;
        // Created once per processor, so lines from earlier calls on the same instance stay in
        // later results.
        _stringBuilder = new StringBuilder();
    }

    #endregion

    #region Fields

    private readonly IRepository<CustomerExtender> _customerExtenderRepository;
    private readonly IRepository<Customer> _customerRepository;
    private readonly ICustomerService _customerService;
    private readonly IRepository<CustomerPassword> _customerPasswordRepository;
    private readonly CustomerSettings _customerSettings;
    private readonly IEncryptionService _encryptionService;
    private readonly AddressHelper _addressHelper;
    private readonly CountryHelper _countryHelper;
    private StringBuilder _stringBuilder;

    #endregion

    #region Public methods

    public async Task<string> InsertCustomers(EnvelopeCustomerDTO envelope)
    { 
        int insertErrors = 0;
        int insertCounter = 0;
        var stopWatch = Stopwatch.StartNew();
        try
        {
            List<CustomerDTO> customerDTOs = envelope.Customers;
            // OZ records share the loop with ordinary customers; InsertCustomer tells them apart
            // by IsOZ.
            customerDTOs.AddRange(envelope.OZs);
            // false sorts before true, so records without a ParentID come first, and the stable
            // OrderBy keeps input order inside each group. This inserts records without a parent
            // before the records that name one, which InsertCustomer passes to
            // MapParentCustomerDeliveryAddress.
            List<CustomerDTO> orderedCustomerDTOs = customerDTOs
                .OrderBy(dto => !string.IsNullOrEmpty(dto.ParentID)) 
                .ToList();
            _stringBuilder.AppendLine(JsonSerializer.Serialize(envelope.OZs));
            // All extenders are loaded once. Each record is checked against this snapshot, taken
            // before the loop.
            var customerExtenders = _customerExtenderRepository.Table.ToList();

            var testJson = JsonSerializer.Serialize(orderedCustomerDTOs.FirstOrDefault());
            _stringBuilder.AppendLine(testJson);
            foreach (var dto in orderedCustomerDTOs)
            {
                // The comparison ignores case, so external IDs "ab1" and "AB1" count as the same
                // customer.
                if (!customerExtenders.Any(pe => pe.ExternalID.
                        Equals(dto.ID.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                {
                    try
                    {
                        // A shipping address belongs to a record when its CustomerID equals the
                        // record's ID. The first one becomes the customer's shipping address, and
                        // the rest are only mapped.
                        var addresses = envelope.ShippingAddresses.Where(cst => cst.CustomerID == dto.ID).ToList();
                        await InsertCustomer(dto, addresses);
                        insertCounter++;
                    }
                    catch (Exception ex)
                    {
                        _stringBuilder.AppendLine($"Error inserting customer {dto.UserName}: {ex.Message},{ex.StackTrace}");
                        insertErrors++;

                    }
                }
            }
        }
        catch (Exception e)
        {
            // Reached only for errors outside the per-customer try, for example when AddRange is
            // given a null OZs list. The summary lines below are written either way.
            _stringBuilder.AppendLine($"Critical error in InsertCustomers: {e}");
        }
        stopWatch.Stop();
        _stringBuilder.AppendLine($"____________________________________________________");
        _stringBuilder.AppendLine($"Inserted {insertCounter} customers.");
        _stringBuilder.AppendLine($"{insertErrors} customer insert errors occured");
        _stringBuilder.AppendLine($"Customer insert took {stopWatch.Elapsed}.");
        return _stringBuilder.ToString();
    }

    #endregion

    #region Private Methods

    private async Task InsertCustomer(CustomerDTO customerDTO, List<AddressDTO> addresses)
    {
        try
        {
            // StateProvince and Region travel on the billing DTO. Shipping DTOs come from the
            // envelope unchanged.
            AddressDTO billingDTO = new AddressDTO(
                customerDTO.BillingStreet,
                customerDTO.BillingCity,
                customerDTO.BillingZipCode,
                customerDTO.BillingCountryCode,
                customerDTO.BillingCountryName,
                customerDTO.StateProvince,
                customerDTO.Region);

            var billingAddress = await _addressHelper.GetOrCreateAddress(customerDTO, billingDTO, AddressType.Billing, _stringBuilder);
            var customerId = 0;

            // OZ records get only a billing address and no shipping address ID. Any other record
            // needs both addresses, or it is abandoned before a customer row exists.
            if (customerDTO.IsOZ.HasValue && customerDTO.IsOZ.Value)
            {
                var customer = await CreateNopCommerceCustomer(customerDTO, billingAddress);
                customerId = customer.Id;
            }
            else
            {
                var shippingAddress = await _addressHelper.GetOrCreateAddress(customerDTO, addresses.FirstOrDefault(), AddressType.Delivery, _stringBuilder);
                if (billingAddress == null || shippingAddress == null)
                {
                    _stringBuilder.AppendLine($"Customer insert aborted. Could not create billing or shipping address. Customer ERP ID: {customerDTO.ID}");
                    return;
                }
                var customer = await CreateNopCommerceCustomer(customerDTO, billingAddress, shippingAddress);
                customerId = customer.Id;
                await _addressHelper.MapCustomerAddress(customerId, shippingAddress.Id);
            }

            // customerId is the identity that the repository insert filled into the new Customer
            // entity. Every later step hangs off this ID, and a failure in one of them does not
            // undo the customer row.
            await CreateCustomerExtender(customerId, customerDTO);
            await _addressHelper.MapCustomerAddress(customerId, billingAddress.Id);
            // Skip(1) leaves out the first address, which served as the shipping address above.
            foreach (var address in addresses.Skip(1))
            {
                var customerAddress = await _addressHelper.GetOrCreateAddress(customerDTO, address, AddressType.Delivery, _stringBuilder);
                if (customerAddress != null)
                    await _addressHelper.MapCustomerAddress(customerId, customerAddress.Id);
            }
             await _addressHelper.MapParentCustomerDeliveryAddress(customerDTO, _stringBuilder);
            // An empty password leaves the customer without a password row. This is logged and
            // does not stop the remaining steps.
            await CreateCustomerPassword(customerId, customerDTO.Password);
            // The customer is read back by ID for the role step. That step throws on null, and the
            // catch below logs it.
            var nopCommerceCustomer = await _customerRepository.GetByIdAsync(customerId);
            await SetCustomerRole(nopCommerceCustomer);
        }
        catch (Exception ex)
        {
            _stringBuilder.AppendLine($"Customer insert failed. Customer ERP ID: {customerDTO.ID}. Exception: {ex.Message} {ex.StackTrace}");
        }
    }
    /// <summary>
    /// Builds the Customer row from the DTO, taking street, ZIP and city from the billing address
    /// entity, and inserts it. Null arguments throw, and InsertCustomer catches and logs them.
    /// </summary>
    private async Task<Customer> CreateNopCommerceCustomer(CustomerDTO customerDTO, Address billingAddress, Address? shippingAddress = null)
    {
        if (customerDTO == null)
            throw new ArgumentNullException(nameof(customerDTO));
        if (billingAddress == null)
            throw new ArgumentNullException(nameof(billingAddress));

        int? shippingAddressId = shippingAddress?.Id;

        // Country comes from BillingCountryCode. A blank or unknown code such as "XX" gives
        // CountryId 0, and then the state lookup returns 0 without querying, so both IDs are
        // stored as 0.
        int countryID = await _countryHelper.GetCountryIdAsync(customerDTO.BillingCountryCode, _stringBuilder);
        var stateProvinceId = await _countryHelper.GetStateProvinceIdAsync(customerDTO.StateProvince, countryID, _stringBuilder);
        // Active falls back to false when the DTO leaves IsActive null, and ShippingAddressId
        // stays null for OZ records.
        var nopCommerceCustomer = new Customer()
        {
            CustomerGuid = Guid.NewGuid(),
            Username = customerDTO.UserName,
            Email = customerDTO.Email,
            FirstName = customerDTO.FirstName,
            LastName = customerDTO.LastName,
            Company = customerDTO.Name,
            StateProvinceId = stateProvinceId,
            Phone = customerDTO.PhoneNumber,
            VatNumber = customerDTO.DIC,
            StreetAddress = billingAddress.Address1,
            ZipPostalCode = billingAddress.ZipPostalCode,
            City = billingAddress.City,
            CountryId = countryID,
            VatNumberStatusId = 1, 
            IsTaxExempt = true,
            AffiliateId = 0,
            HasShoppingCartItems = false, 
            RequireReLogin = false, 
            FailedLoginAttempts = 0,

            Active = customerDTO.IsActive ?? false,
            Deleted = false, 
            IsSystemAccount = false,

            CreatedOnUtc = DateTime.UtcNow,
            LastActivityDateUtc = DateTime.UtcNow,
            RegisteredInStoreId = 1, 

            BillingAddressId = billingAddress.Id,
            ShippingAddressId = shippingAddressId,
        };
        await _customerRepository.InsertAsync(nopCommerceCustomer);
        return nopCommerceCustomer;
    }
    /// <summary>
    /// Links the external ID, parent ID and code to the nopCommerce customer. ICO is stored as an
    /// empty string instead of null. An insert failure is only logged, and the customer row already
    /// inserted remains.
    /// </summary>
    private async Task CreateCustomerExtender(int customerId, CustomerDTO customerDTO)
    {
        CustomerExtender customerExtender = new CustomerExtender
        {
            Code = customerDTO.Code,
            ExternalID = customerDTO.ID,
            NOPCCustomerID = customerId,
            ExternalParentID = customerDTO.ParentID,
            ICO = string.IsNullOrEmpty(customerDTO.ICO) ? "" : customerDTO.ICO
        };
        try
        {
            await _customerExtenderRepository.InsertAsync(customerExtender); ;
        }
        catch (Exception e)
        {

            _stringBuilder.AppendLine($"Error creating CustomerExtender: {e.Message}; {e.StackTrace}");
        }
    }
    private async Task CreateCustomerPassword(int customerId, string password)
    {
        if (string.IsNullOrEmpty(password))
        {
            _stringBuilder.AppendLine($"Customer synchro error: CustomerDTO password is empty. CustomerId: {customerId}");
            return;
        }
        try
        {
            // Each customer gets a new 8-character salt, and the hash uses the password format
            // from CustomerSettings. The salt is stored next to the hash in the password row.
            string passwordSalt = _encryptionService.CreateSaltKey(8);
            string passwordHash = _encryptionService.CreatePasswordHash(password, passwordSalt, _customerSettings.HashedPasswordFormat);

            var nopCustomerPassword = new CustomerPassword()
            {
                CustomerId = customerId,
                Password = passwordHash,
                PasswordFormatId = 1,
                PasswordFormat = PasswordFormat.Hashed,
                CreatedOnUtc = DateTime.UtcNow,
                PasswordSalt = passwordSalt
            };
            await _customerPasswordRepository.InsertAsync(nopCustomerPassword);
        }
        catch (Exception ex)
        {
            _stringBuilder.AppendLine($"Customer password creation failed. CustomerId: {customerId}. Exception: {ex.StackTrace}");
        }
    }
    /// <summary>
    /// Moves the customer from the Guests role to the Registered role. A Guests mapping is removed
    /// if present, and a Registered mapping is added only if one is not already there, so a repeat
    /// call adds no duplicate.
    /// </summary>
    private async Task SetCustomerRole(Customer customer)
    {
        if (customer == null)
            throw new ArgumentNullException(nameof(customer));

        try
        {
            // Roles are read once here, and both checks below use this same list.
            var existingMappings = await _customerService.GetCustomerRolesAsync(customer, false);

            var guestRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.GuestsRoleName);
            if (guestRole != null && existingMappings.FirstOrDefault(cr => cr.Id == guestRole.Id) != null)
            {
                await _customerService.RemoveCustomerRoleMappingAsync(customer, guestRole);
            }

            var registeredRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName);
            // If Registered is missing, the method returns after the Guests mapping has already
            // been removed, leaving the customer without either role.
            if (registeredRole is null)
            {
                _stringBuilder.AppendLine("Role 'Registered' was not found");
                return;
            }


            if (existingMappings.Any(cr => cr.Id == registeredRole.Id))
            {
                return;
            }

            var customerRoleMapping = new CustomerCustomerRoleMapping
            {
                CustomerId = customer.Id,
                CustomerRoleId = registeredRole.Id
            };

            await _customerService.AddCustomerRoleMappingAsync(customerRoleMapping);
        }
        catch (Exception ex)
        {
            // Role errors are logged and not rethrown, so InsertCustomer still completes.
            _stringBuilder.AppendLine($"Error while setting role to customer with ID: {customer?.Id}. Exception: {ex.Message}");
        }
    }
    #endregion
}
