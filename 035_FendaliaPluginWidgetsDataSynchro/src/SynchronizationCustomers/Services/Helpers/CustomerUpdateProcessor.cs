/*
 * Applies incoming customer DTOs to customers that already exist. Each DTO is matched to a
 * CustomerExtender by external ID. For each match, the extender fields are saved, the address
 * links are replaced through AddressHelper, and the name, contact and billing fields are written
 * to the customer table with raw SQL. A failure for one customer is logged and counted, and the
 * loop goes on. Every message goes into one StringBuilder that is shared by all methods and passed
 * to AddressHelper. Because the builder is created once per instance, a second UpdateCustomers
 * call on the same instance returns the earlier run's text as well.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Core.Domain;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Nop.Data;
using Nop.Data.Mapping;
using Nop.Core.Domain.Customers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Text;
using System.Transactions;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.Services.Helpers;

/// <summary>
/// Helper pro update zákazníků.
/// </summary>
internal sealed class CustomerUpdateProcessor
{
    private readonly IRepository<CustomerExtender> _customerExtender;
    private readonly IRepository<CustomerAddressMapping> _customerAddressMapper;
    private readonly AddressHelper _addressHelper;
    /// <summary>
    /// Read once from the "ConnectionString" entry and used only by the raw-SQL update.
    /// </summary>
    private string _connectionString;
    /// <summary>
    /// Shared log for the whole instance; its text is the return value of UpdateCustomers.
    /// </summary>
    private StringBuilder _stringBuilder = null!;

    public CustomerUpdateProcessor(IRepository<CustomerExtender> customerExtender, IRepository<CustomerAddressMapping> customerAddressMapper,
        AddressHelper addressHelper, IConfiguration configuration)
    { 
        _customerExtender = customerExtender;
        _customerAddressMapper = customerAddressMapper;
        _addressHelper = addressHelper;
        _connectionString = configuration.GetConnectionString("ConnectionString")!;
        _stringBuilder = new StringBuilder();
    }

    public async Task<string> UpdateCustomers(IEnumerable<CustomerDTO> customerDTOs)
    {
        var errorOccurred = false;
        var updateErrors = 0;
        var updateCounter = 0;
        var stopwatch = Stopwatch.StartNew();

        try
        {
            // Sorting by a bool puts false before true, so extenders whose ExternalParentID is
            // empty (key false) come first.
            var customerExtenders = _customerExtender.GetAll().Where(e => customerDTOs.Select(dto => dto.ID).Contains(e.ExternalID))
            .OrderBy(e => !string.IsNullOrEmpty(e.ExternalParentID)).ToList();  // Customers with an external parent ID (NOT null or empty) are subordinate,
                                                                                // they are updated after the others
            foreach (var extender in customerExtenders)
            {
                // Matching here ignores case. When DTO IDs repeat, the first DTO wins. If a DTO
                // with a null ID comes before the match in the list, this lambda throws, and the
                // outer catch ends the whole run.
                var dto = customerDTOs.FirstOrDefault(dto => dto.ID.Equals(extender.ExternalID, StringComparison.InvariantCultureIgnoreCase));

                // A skipped extender is counted neither as updated nor as an error.
                if (dto is null)
                    continue;

                try
                {
                    await UpdateCustomer(extender, dto);
                    updateCounter++;
                }
                catch (Exception ex)
                {
                    // A per-customer failure is recorded, and the loop continues with the next
                    // extender.
                    errorOccurred = true;
                    _stringBuilder.AppendLine($"Error updating customer with ID {extender.NOPCCustomerID}: {ex.Message}");
                    updateErrors++;
                }
            }
        }
        catch (Exception ex)
        {
            // A failure outside the per-customer handling, such as while loading the extenders,
            // stops the run. The counters keep the values reached so far.
            errorOccurred = true;
            _stringBuilder.AppendLine($"Critical error in UpdateCustomers: {ex}");
        }

        // The success line appears only when no error occurred at either level.
        if (!errorOccurred)
        {
            _stringBuilder.AppendLine($"All customer updates finished successfully.");
        }

        // The summary is appended in every case, including after a critical error.
        stopwatch.Stop();
        _stringBuilder.AppendLine("____________________________________________________");
        _stringBuilder.AppendLine($"Updated {updateCounter} customers.");
        _stringBuilder.AppendLine($"{updateErrors} customer update errors occurred.");
        _stringBuilder.AppendLine($"Customer update took {stopwatch.Elapsed}.");

        return _stringBuilder.ToString();
    }

    private async Task UpdateCustomer(CustomerExtender extender, CustomerDTO dto)
    {
        try
        {
            // This save runs before the transaction scope, so it stays committed even if the
            // address step rolls back.
            await UpdateCustomerExtender(extender, dto);
            // Existing address links are removed before the new ones are written, so the customer
            // ends up with exactly the addresses in the DTO. Both run in one transaction, so a
            // failing UpdateAddresses leaves the old links in place.
            using (var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await _customerAddressMapper.DeleteAsync(ca => ca.CustomerId == extender.NOPCCustomerID);
                await _addressHelper.UpdateAddresses(extender.NOPCCustomerID, dto, _stringBuilder);
                transaction.Complete();
            }
            // The raw-SQL step runs last, so the ERP link and the addresses are written even when
            // it fails; its error still reaches the caller, which counts the customer as an error.
            await UpdateCustomerBasicInfo(extender.NOPCCustomerID, dto);
        }
        catch (Exception ex)
        {
            // Rethrowing lets UpdateCustomers count the error. A failed basic-info step therefore
            // logs three lines: one there, one here and one in the caller.
            _stringBuilder.AppendLine($"Customer update failed. Customer ERP ID: {dto.ID}. CustomerExtender nopCom ID: {extender.Id} Exception: {ex.StackTrace}");
            throw;
        }
    }

    // Updates basic information for the customer using the Customer table from nopCommerce.
    private async Task UpdateCustomerBasicInfo(int customerID, CustomerDTO dto)
    {
        try
        {
            // The table name is resolved through the name-compatibility mapping, so the query
            // follows any custom name set for Customer.
            var customerTableName = NameCompatibilityManager.GetTableName(typeof(Customer));

            // Values go in as parameters, and only the resolved table name is interpolated. A null
            // DTO field becomes DBNull, so it sets the column to NULL rather than keeping the old
            // value.
            var query = $@"
                    UPDATE {customerTableName}
                    SET 
                        Company = @Company,
                        FirstName = @FirstName,
                        LastName = @LastName,
                        VatNumber = @DIC,
                        Phone = @Phone,
                        StreetAddress = @StreetAddress,
                        ZipPostalCode = @ZipPostalCode,
                        City = @City
                    WHERE Id = @CustomerID";

            // The connection opens after the transaction scope has been disposed, so this update
            // commits on its own.
            using var connection = new SqlConnection(_connectionString);
            using var command = new SqlCommand(query, connection);

            command.Parameters.AddWithValue("@Company", dto.Name ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@FirstName", dto.FirstName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@LastName", dto.LastName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@DIC", dto.DIC ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@Phone", dto.PhoneNumber ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@StreetAddress", dto.BillingStreet ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@ZipPostalCode", dto.BillingZipCode ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@City", dto.BillingCity ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@CustomerID", customerID);

            // Open and ExecuteNonQuery are synchronous, and the method has no await. The
            // affected-row count is ignored, so an ID with no matching row changes nothing and
            // raises no error.
            connection.Open();
            command.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            _stringBuilder.AppendLine($"Customer basic info update failed. Customer ERP ID: {dto.ID}. CustomerID: {customerID}. Exception: {ex.StackTrace}");
            throw;
        }
    }

    /// <summary>
    /// Only Code, ExternalParentID and ICO are overwritten; ExternalID and NOPCCustomerID stay as
    /// they were. A null ParentID makes the customer sort among the first group on the next run.
    /// </summary>
    private async Task UpdateCustomerExtender(CustomerExtender extender, CustomerDTO dto)
    {
        extender.Code = dto.Code;
        extender.ExternalParentID = dto.ParentID;
        extender.ICO = dto.ICO;
        await _customerExtender.UpdateAsync(extender);
    }
}
