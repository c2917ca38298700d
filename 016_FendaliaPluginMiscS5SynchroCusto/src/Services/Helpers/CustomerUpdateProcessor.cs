/*
 * Pushes ERP customer data into existing nopCommerce customers. UpdateCustomers picks the
 * CustomerExtender rows that match the incoming DTOs. For each one, UpdateCustomer writes the
 * Customer row with raw SQL and copies the ERP fields onto the extender through the repository. It
 * then replaces the customer's address mappings through AddressHelper inside a transaction. Every
 * step logs into one StringBuilder held by the instance, and UpdateCustomers returns that text as
 * its report.
 */
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Transactions;
using Fendalia.Plugin.Misc.S5SynchroCustomer.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Microsoft.Data.SqlClient;
using Nop.Core.Domain.Customers;
using Nop.Data;
using Microsoft.Extensions.Configuration;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Services.Helpers;

public sealed class CustomerUpdateProcessor
{
    private readonly IRepository<CustomerExtender> _customerExtender;
    private readonly IRepository<CustomerAddressMapping> _customerAddressMapper;
    private readonly AddressHelper _addressHelper;

    private string _connectionString;
    /// <summary>
    /// Created once per instance and never cleared here, so a later UpdateCustomers call on the
    /// same instance returns the earlier report text as well.
    /// </summary>
    private StringBuilder _stringBuilder;

    public CustomerUpdateProcessor(
        IRepository<CustomerExtender> customerExtender,
        IRepository<CustomerAddressMapping> customerAddressMapper,
        AddressHelper addressHelper,
        IConfiguration configuration)
    {
        _customerExtender = customerExtender;
        _customerAddressMapper = customerAddressMapper;
        _addressHelper = addressHelper;

        // Read from the "ConnectionString" entry. Only UpdateCustomerBasicInfo uses it, opening
        // its own SqlConnection for each customer.
        _connectionString = configuration.GetConnectionString("ConnectionString");
        _stringBuilder = new StringBuilder();
    }

    public async Task<string> UpdateCustomers(IEnumerable<CustomerDTO> customerDTOs)
    {
        bool errorOccurred = false;
        int updateErrors = 0;
        int updateCounter = 0;

        Stopwatch stopwatch = Stopwatch.StartNew();

        try
        {
            // Keeps extenders whose ExternalERPID equals the string form of some DTO ID and whose
            // ExternalERPParentID is non-empty. Ordering by IsOZ puts false before true, so plain
            // customers are updated before OZ records.
            List<CustomerExtender> customersToUpdate = _customerExtender
                .GetAll()
                .Where(e => customerDTOs.Select(dto => dto.ID.ToString()).Contains(e.ExternalERPID))
                .Where(e => !string.IsNullOrEmpty(e.ExternalERPParentID))
                .OrderBy(e => e.IsOZ)
                .ToList();

            foreach (var extender in customersToUpdate)
            {
                // This lookup ignores case and takes the first DTO when several share an ID.
                var dto = customerDTOs.FirstOrDefault(dto => dto.ID.ToString().Equals(extender.ExternalERPID, StringComparison.InvariantCultureIgnoreCase));

                if(dto != null)
                {
                    try
                    {
                        await UpdateCustomer(extender, dto);
                        // UpdateCustomer catches its own exceptions. A customer whose update
                        // failed inside it is logged there and still counted here.
                        updateCounter++;
                    }
                    catch (Exception ex)
                    {
                        errorOccurred = true;

                        _stringBuilder.AppendLine($"Error updating customer with ID {extender.NOPCCustomerID}: {ex.Message}");
                        updateErrors++;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            errorOccurred = true;

            _stringBuilder.AppendLine($"Critical error in UpdateCustomers: {ex}");
        }

        // The success line depends only on errors flagged in this method, not on messages logged
        // by the helper methods.
        if (!errorOccurred)
        {
            _stringBuilder.AppendLine("All customer updates finished successfully.");
        }

        stopwatch.Stop();
        _stringBuilder.AppendLine("____________________________________________________");

        _stringBuilder.AppendLine($"Updated {updateCounter} customers.");
        _stringBuilder.AppendLine($"{updateErrors} customer update errors occurred.");
        _stringBuilder.AppendLine($"Customer update took {stopwatch.Elapsed}.");

        return _stringBuilder.ToString();
    }

    /// <summary>
    /// The steps run in order and share a single try block. If the extender update throws, the
    /// address mappings are not deleted. The delete and UpdateAddresses share one transaction, so
    /// if UpdateAddresses fails, the customer keeps its address mappings.
    /// </summary>
    private async Task UpdateCustomer(CustomerExtender extender, CustomerDTO dto)
    {
        try
        {
            await UpdateCustomerBasicInfo(extender.NOPCCustomerID, dto);

            await UpdateCustomerExtender(extender, dto);

            // The async flow option lets the ambient transaction follow the awaits. Without it the
            // scope would not carry across continuations.
            using (var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await _customerAddressMapper.DeleteAsync(ca => ca.CustomerId == extender.NOPCCustomerID);

                await _addressHelper.UpdateAddresses(extender.NOPCCustomerID, dto, _stringBuilder);
                // Complete is reached only when both calls return. Disposing the scope without it
                // rolls back the delete.
                transaction.Complete();
            }
        }
        catch (Exception ex)
        {
            _stringBuilder.AppendLine($"Customer update failed. Customer ERP ID: {dto.ID}. CustomerExtender nopCom ID: {extender.Id} Exception: {ex.StackTrace}");
        }
    }

    private async Task UpdateCustomerBasicInfo(int customerID, CustomerDTO dto)
    {
        try
        {
            string query = """
                    UPDATE Customer
                    SET 
                        UserName = @UserName,
                        Company = @Company,
                        FirstName = @FirstName,
                        LastName = @LastName,
                        Email = @Email,
                        VatNumber = @DIC,
                        Phone = @Phone,
                        StreetAddress = @StreetAddress,
                        ZipPostalCode = @ZipPostalCode,
                        City = @City
                    WHERE Id = @CustomerID
                    """;

            using SqlConnection connection = new SqlConnection(_connectionString);
            using SqlCommand command = new SqlCommand(query, connection);
            // Null DTO values are sent as DBNull, so a missing value clears the column instead of
            // keeping the old one. Name feeds Company, DIC feeds VatNumber, and the billing fields
            // feed the address columns.
            command.Parameters.AddWithValue("@UserName", dto.UserName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@Company", dto.Name ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@FirstName", dto.FirstName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@LastName", dto.LastName ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@Email", dto.Email ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@DIC", dto.DIC ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@Phone", dto.PhoneNumber ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@StreetAddress", dto.BillingStreet ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@ZipPostalCode", dto.BillingZipCode ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@City", dto.BillingCity ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@CustomerID", customerID);

            connection.Open();
            command.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
            // The error is logged and swallowed, so UpdateCustomer goes on to the extender and
            // address steps even when this SQL update fails.
            _stringBuilder.AppendLine($"Customer basic info update failed. Customer ERP ID: {dto.ID}. CustomerID: {customerID}. Exception: {ex.StackTrace}");
        }
    }

    private async Task UpdateCustomerExtender(CustomerExtender extender, CustomerDTO dto)
    {
        // The ParentID written here is what the ExternalERPParentID filter in UpdateCustomers
        // checks on the next run.
        extender.Code = dto.Code;
        extender.ExternalERPParentID = dto.ParentID.ToString();
        extender.IsOZ = dto.IsOZ;
        extender.ICO = dto.ICO;

        // Exceptions from UpdateAsync are not caught here and reach UpdateCustomer's handler.
        await _customerExtender.UpdateAsync(extender);
    }
}
