/*
 * Soft-deletes each locally linked customer whose external ID is absent from the incoming customer
 * list, then cleans up addresses. Customer extender rows pair an external ID with a nopCommerce
 * customer ID. Rows whose external ID is missing from the list are selected, and each customer is
 * flagged deleted and inactive through the customer service. Address cleanup then runs through
 * AddressHelper: unused addresses first, then billing addresses rebuilt from the DTOs, then the
 * given shipping addresses. All progress lines go into one StringBuilder, whose text is returned.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Infrastructure.Enums;
using Nop.Data;
using Nop.Services.Customers;
using System.Diagnostics;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;

internal sealed class CustomerDeleteProcessor
{
    #region Ctr

    public CustomerDeleteProcessor(
        ICustomerService customerService,
        IRepository<CustomerExtender> customerExtender,
        AddressHelper addressHelper)
    {
        _customerExtender = customerExtender;
        _customerService = customerService;
        _addressHelper = addressHelper;
        // The builder lives as long as the processor, so a second call on the same instance also
        // returns the first call's lines.
        _stringBuilder = new StringBuilder();
    }

    #endregion

    #region Fields

    private readonly IRepository<CustomerExtender> _customerExtender;
    private readonly ICustomerService _customerService;
    private StringBuilder _stringBuilder;
    private AddressHelper _addressHelper;

    #endregion

    #region Public methods

    public async Task<string> DeleteCustomersAsync(IEnumerable<CustomerDTO> customerDTOs, IEnumerable<AddressDTO> shippingAddressDTOs)
    {
        var stopWatch = Stopwatch.StartNew();
        // The list is taken as the complete set of current customers. For example, IDs {A, B}
        // against extenders A, B and C select only C. An empty list selects every extender.
        var ms5IdsFromDto = new HashSet<string>(customerDTOs.Select(dto => dto.ID).Distinct());

        // Only the two IDs are projected, and the result is materialized with ToListAsync before
        // any customer is updated.
        var customerExtendersToDelete = await _customerExtender.GetAll()
            .Where(pe => !ms5IdsFromDto.Contains(pe.ExternalID))
            .Select(pe => new
            {
                NOPCCustomerID = pe.NOPCCustomerID,
                CustomerExtenderID = pe.Id,
            })
            .ToListAsync();

        // Runs all lookups and updates one after another on the same services and the same
        // StringBuilder.
        foreach (var customerExtender in customerExtendersToDelete)
        {
            try
            {
                var customer = await _customerService.GetCustomerByIdAsync(customerExtender.NOPCCustomerID);
                if (customer != null)
                {
                    // Customers already flagged deleted are left untouched. The customer row
                    // itself is never removed, only marked deleted and inactive.
                    if (!customer.Deleted)
                    {
                        customer.Deleted = true;
                        customer.Active = false;
                        await _customerService.UpdateCustomerAsync(customer);
                    }
                }
                else
                {
                    _stringBuilder.AppendLine($"Customer to delete was not found. CustomerID: {customerExtender.NOPCCustomerID}.");
                }
            }
            catch (Exception ex)
            {
                // A failure for one customer is logged, and the loop moves on to the next.
                _stringBuilder.AppendLine($"Error during customer deletion. CustomerID: {customerExtender.NOPCCustomerID}: {ex.Message}");
            }
        }
        stopWatch.Stop();
        _stringBuilder.AppendLine($"____________________________________________________");
        _stringBuilder.AppendLine($"Deleted {customerExtendersToDelete.Count} customers.");
        _stringBuilder.AppendLine($"Customers deletion took {stopWatch.Elapsed}.");

        await _addressHelper.DeleteAllUnusedAddresses(_stringBuilder);

        // Billing addresses are rebuilt from each customer DTO's billing fields, with state and
        // region passed as null.
        var billingAddressDTOs = customerDTOs.Select(c => new AddressDTO(c.BillingStreet,
                                                                c.BillingCity,
                                                                c.BillingZipCode,
                                                                c.BillingCountryCode,
                                                                c.BillingCountryName,
                                                                null,
                                                                null));

        await _addressHelper.Delete(billingAddressDTOs, AddressType.Billing, _stringBuilder);
        await _addressHelper.Delete(shippingAddressDTOs, AddressType.Delivery, _stringBuilder);
        return _stringBuilder.ToString();
    }

    #endregion
}
