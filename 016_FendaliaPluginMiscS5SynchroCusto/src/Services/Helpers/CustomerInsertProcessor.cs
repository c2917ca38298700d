/*
 * Imports customer DTOs from an ERP as nopCommerce customers and returns a text log of the run.
 * InsertCustomers sorts the DTOs so those without a parent come first and skips any whose ID
 * already has a CustomerExtender. For each remaining DTO, InsertCustomer creates or reuses
 * addresses, then inserts the Customer row, the extender, the address mappings, a hashed password
 * and the Registered role, in that order. After the loop, the full received collection goes to
 * CustomerOzMapper. Every step, including those in the address and mapper helpers, appends to one
 * shared StringBuilder, and the caller gets its content back as the result.
 */
using Fendalia.Plugin.Misc.S5SynchroCustomer.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Nop.Services.Customers;
using Nop.Services.Security;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Services.Helpers
{
    public sealed class CustomerInsertProcessor
    {
        private readonly IRepository<CustomerExtender> _customerExtenderRepository;
        private readonly IRepository<Customer> _customerRepository;
        private readonly ICustomerService _customerService;
        private readonly IRepository<CustomerPassword> _customerPasswordRepository;
        private readonly CustomerSettings _customerSettings;
        private readonly IEncryptionService _encryptionService;
        private readonly AddressHelper _addressHelper;
        private readonly CustomerOzMapper _customerOzMapper;
        /// <summary>
        /// Shared log written by every method here and by the helpers it is passed to. It is
        /// created once in the constructor and not cleared between calls, so each returned string
        /// holds everything this instance has logged so far.
        /// </summary>
        private StringBuilder _stringBuilder;

        public CustomerInsertProcessor(
            IRepository<CustomerExtender> customerExtenderRepository,
            IRepository<Customer> customerRepository,
            IRepository<CustomerPassword> customerPasswordRepository,
            CustomerSettings customerSettings,
            ICustomerService customerService,
            IEncryptionService encryptionService,
            CustomerOzMapper customerOzMapper,
            AddressHelper addressHelper)
        {
            _customerExtenderRepository = customerExtenderRepository;
            _customerRepository = customerRepository;
            _customerPasswordRepository = customerPasswordRepository;
            _customerSettings = customerSettings;
            _customerService = customerService;
            _encryptionService = encryptionService;
            _addressHelper = addressHelper;
            _customerOzMapper = customerOzMapper;

            _stringBuilder = new StringBuilder();
        }

        /// <summary>
        /// Returns the log text instead of throwing. Per-DTO failures are caught inside the loop
        /// and any other failure by the outer handler, and the summary lines below are appended in
        /// both cases.
        /// </summary>
        public async Task<string> InsertCustomers(IEnumerable<CustomerDTO> customerDTOs)
        {
            var insertErrors = 0;
            var insertCounter = 0;
            var sw = Stopwatch.StartNew();

            try
            {
                // OrderBy on a bool puts false before true, so DTOs whose ParentID is null or
                // Guid.Empty are inserted before child DTOs. For example, [child A, root B, child
                // C] becomes [B, A, C]; OrderBy is stable, so input order is kept within each
                // group.
                var sortedDTOs = customerDTOs.OrderBy(dto => dto.ParentID != null && dto.ParentID != Guid.Empty).ToList();
                // The whole extender table is loaded into memory once and used for the duplicate
                // check below.
                var customerExtenders = _customerExtenderRepository.Table.ToList();
                bool errorOccurred = false;
                // Only the first sorted DTO is logged, with its password removed. On empty input
                // FirstOrDefault gives null, and the logged text is the JSON literal null.
                _stringBuilder.AppendLine(SerializeForLog(sortedDTOs.FirstOrDefault()));

                foreach (var dto in sortedDTOs)
                {
                    // A DTO is skipped when an existing extender's ExternalERPID matches its
                    // ID. The extender list is read once before the loop, so extenders created
                    // during this run are not seen by this check.
                    if (!customerExtenders.Any(pe => string.Equals(pe.ExternalERPID, dto.ID.ToString(), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        try
                        {
                            await InsertCustomer(dto);
                            insertCounter++;
                        }
                        catch (Exception ex)
                        {
                            errorOccurred = true;
                            _stringBuilder.AppendLine($"Error inserting customer {dto.UserName}: {ex}");
                            insertErrors++;
                        }
                    }
                }

                // Receives the original, unsorted collection, including DTOs that were skipped
                // above because they already had an extender.
                await _customerOzMapper.MapCustomersToOz(customerDTOs, _stringBuilder);

                // errorOccurred is set only by the catch inside the loop, so the success line
                // depends on that handler alone.
                if (errorOccurred is not true)
                {
                    _stringBuilder.AppendLine($"All customer inserts finished successfully.");
                }
            }
            catch (Exception ex)
            {
                _stringBuilder.AppendLine($"Critical error in InsertCustomers: {ex}");
            }

            sw.Stop();

            _stringBuilder.AppendLine("____________________________________________________");
            _stringBuilder.AppendLine($"Inserted {insertCounter} customers.");
            _stringBuilder.AppendLine($"{insertErrors} customer insert errors occured");
            _stringBuilder.AppendLine($"Customer insert took {sw.Elapsed}.");

            return _stringBuilder.ToString();
        }

        private static string SerializeForLog(CustomerDTO customerDTO)
        {
            // A null DTO produces no JsonObject, so the method falls back to plain serialization
            // and removes no keys.
            if (JsonSerializer.SerializeToNode(customerDTO) is not JsonObject node)
            {
                return JsonSerializer.Serialize(customerDTO);
            }

            // Keys are matched case-insensitively and copied into a list first, because removing
            // entries from the JsonObject while enumerating it would break the enumeration.
            var passwordKeys = node.Select(p => p.Key)
                .Where(k => k.Equals(nameof(CustomerDTO.Password), StringComparison.OrdinalIgnoreCase))
                .ToList();
            foreach (var key in passwordKeys)
            {
                node.Remove(key);
            }

            return node.ToJsonString();
        }

        /// <summary>
        /// Addresses are created first because the Customer row stores their Ids. The extender,
        /// address mappings, password and role all need the Id from the customer insert. Exceptions
        /// are caught here and logged with only the stack trace, so the caller counts the call as
        /// completed.
        /// </summary>
        private async Task InsertCustomer(CustomerDTO customerDTO)
        {
            try
            {
                var billingAddressToCreate = new AddressDTO(customerDTO.BillingStreet, customerDTO.BillingCity, customerDTO.BillingZipCode, customerDTO.BillingCountryCode, customerDTO.BillingCountryName);
                var billingAddress = await _addressHelper.GetOrCreateAddress(customerDTO, billingAddressToCreate, AddressType.Billing, _stringBuilder);

                // The first address in the list becomes the customer's default shipping address.
                // Any others are created or reused and mapped in the loop below.
                var shippAddressess = AddressDTO.CreateAddressList(customerDTO);
                var shippAddress = shippAddressess.FirstOrDefault();
                var shippingAddress = await _addressHelper.GetOrCreateAddress(customerDTO, shippAddress, AddressType.Delivery, _stringBuilder);

                var newNopCommerceCustomer = await CreateNopCommerceCustomer(customerDTO, billingAddress, shippingAddress);
                int customerId = newNopCommerceCustomer.Id;

                await CreateCustomerExtender(customerId, customerDTO);

                await _addressHelper.MapCustomerAddress(customerId, billingAddress.Id);
                await _addressHelper.MapCustomerAddress(customerId, shippingAddress.Id);

                foreach (var address in shippAddressess.Skip(1))
                {
                    var shippingAddressToMap = await _addressHelper.GetOrCreateAddress(customerDTO, address, AddressType.Delivery, _stringBuilder);
                    await _addressHelper.MapCustomerAddress(customerId, shippingAddressToMap.Id);
                }

                // Runs after this customer's own addresses are mapped and receives the DTO rather
                // than the new customer Id.
                await _addressHelper.MapParentCustomerDeliveryAddress(customerDTO, _stringBuilder);

                await CreateCustomerPassword(customerId, customerDTO.Password);
                await SetCustomerRole(newNopCommerceCustomer);
            }
            catch (Exception ex)
            {
                _stringBuilder.AppendLine($"Customer insert failed. Customer ERP ID: {customerDTO.ID}. Exception: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Throws on any null argument, which InsertCustomer catches and logs. Street, zip and city
        /// are copied from the billing Address object, not from the DTO's billing fields. The
        /// caller reads Id from the returned object after InsertAsync.
        /// </summary>
        private async Task<Customer> CreateNopCommerceCustomer(CustomerDTO customerDTO, Address billingAddress, Address shippingAddress)
        {
            if (customerDTO is null)
            {
                throw new ArgumentNullException(nameof(customerDTO));
            }

            if (billingAddress is null)
            {
                throw new ArgumentNullException(nameof(billingAddress));
            }

            if (shippingAddress is null)
            {
                throw new ArgumentNullException(nameof(shippingAddress));
            }

            // The country Id comes from the DTO's billing country code, not from the shipping
            // address.
            var countryId = await _addressHelper.GetCountryIdAsync(customerDTO.BillingCountryCode, _stringBuilder);

            var nopCommerceCustomer = new Customer
            {
                CustomerGuid = Guid.NewGuid(),
                Username = customerDTO.UserName,
                FirstName = customerDTO.FirstName,
                LastName = customerDTO.LastName,
                Company = customerDTO.Name,
                Email = customerDTO.Email,
                Phone = customerDTO.PhoneNumber,
                VatNumber = customerDTO.DIC,
                StreetAddress = billingAddress.Address1,
                ZipPostalCode = billingAddress.ZipPostalCode,
                City = billingAddress.City,
                CountryId = countryId,
                VatNumberStatusId = 1,
                IsTaxExempt = true,
                AffiliateId = 0,
                HasShoppingCartItems = false,
                RequireReLogin = false,
                FailedLoginAttempts = 0,
                Active = true,
                Deleted = false,
                IsSystemAccount = false,
                CreatedOnUtc = DateTime.UtcNow,
                LastActivityDateUtc = DateTime.UtcNow,
                RegisteredInStoreId = 1,
                BillingAddressId = billingAddress.Id,
                ShippingAddressId = shippingAddress.Id
            };

            await _customerRepository.InsertAsync(nopCommerceCustomer);
            return nopCommerceCustomer;
        }

        /// <summary>
        /// Links the ERP ID to the nopCommerce customer Id; this is the record InsertCustomers
        /// checks to skip existing customers. A failed insert is logged and not rethrown, so
        /// address mapping, password and role steps still run.
        /// </summary>
        private async Task CreateCustomerExtender(int customerId, CustomerDTO customerDTO)
        {
            var customerExtender = new CustomerExtender
            {
                Code = customerDTO.Code,
                ExternalERPID = customerDTO.ID.ToString(),
                NOPCCustomerID = customerId,
                ExternalERPParentID = customerDTO.ParentID.ToString(),
                IsOZ = customerDTO.IsOZ,
                ICO = customerDTO.ICO
            };

            try
            {
                await _customerExtenderRepository.InsertAsync(customerExtender);
            }
            catch (Exception ex)
            {
                _stringBuilder.AppendLine($"Error creating CustomerExtender: {ex.Message}; {ex.StackTrace}");
            }
        }

        private async Task CreateCustomerPassword(int customerId, string password)
        {
            // A null or empty password is logged and the method returns, so the customer gets no
            // password row.
            if (string.IsNullOrEmpty(password))
            {
                _stringBuilder.AppendLine($"Customer synchro error: CustomerDTO password is empty. CustomerId: {customerId}");
                return;
            }

            try
            {
                // A new salt is generated for each customer and stored beside the hash, so a later
                // login can hash the entered password with the same salt. The hash algorithm comes
                // from CustomerSettings.
                var saltKey = _encryptionService.CreateSaltKey(8);
                var hashPassword = _encryptionService.CreatePasswordHash(password, saltKey, _customerSettings.HashedPasswordFormat);

                var customerPassword = new CustomerPassword
                {
                    CustomerId = customerId,
                    Password = hashPassword,
                    PasswordFormatId = 1,
                    PasswordFormat = PasswordFormat.Hashed,
                    CreatedOnUtc = DateTime.UtcNow,
                    PasswordSalt = saltKey
                };

                await _customerPasswordRepository.InsertAsync(customerPassword);
            }
            catch (Exception ex)
            {
                _stringBuilder.AppendLine($"Customer password creation failed. CustomerId: {customerId}. Exception: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Replaces a Guests mapping with a Registered mapping. A null customer throws before the
        /// try block, and the caller's handler logs it.
        /// </summary>
        private async Task SetCustomerRole(Customer customer)
        {
            if (customer is null)
            {
                throw new ArgumentNullException(nameof(customer));
            }

            try
            {
                // Mappings are read once, so both the Guests check and the Registered check use
                // this snapshot.
                var existingMappings = await _customerService.GetCustomerRolesAsync(customer);

                var guestRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.GuestsRoleName);
                if (guestRole is not null && existingMappings.FirstOrDefault(cr => cr.Id == guestRole.Id) is not null)
                {
                    await _customerService.RemoveCustomerRoleMappingAsync(customer, guestRole);
                }

                var registeredRole = await _customerService.GetCustomerRoleBySystemNameAsync(NopCustomerDefaults.RegisteredRoleName);
                // If the Registered role is missing, the method logs and returns, and a Guests
                // mapping removed above stays removed.
                if (registeredRole is null)
                {
                    _stringBuilder.AppendLine("Role 'Registered' was not found");
                    return;
                }

                // Returning here avoids adding a second mapping for a role the customer already
                // has.
                if (existingMappings.Any(cr => cr.Id == registeredRole.Id))
                {
                    return;
                }

                var newCustomerRoleMapping = new CustomerCustomerRoleMapping
                {
                    CustomerId = customer.Id,
                    CustomerRoleId = registeredRole.Id,
                };

                await _customerService.AddCustomerRoleMappingAsync(newCustomerRoleMapping);
            }
            catch (Exception ex)
            {
                _stringBuilder.AppendLine($"Error while setting role to customer with ID: {customer?.Id}. Exception: {ex.Message}");
            }
        }
    }
}
