/*
 * Contract for listing customers and applying an edit request. The alias selects the
 * Api.DTOs.Customers edit model, matching the one the customer controller binds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Shared;
using Fendalia.Plugin.Misc.EshopManagerApi.DTOs.Customers;
using CustomerEditRequestModel = Fendalia.Plugin.Misc.EshopManager.Api.DTOs.Customers.CustomerEditRequestModel;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Interfaces.Customers;

public interface IEshopManagerCustomerService
{
    Task<List<CustomerResponseModel>> GetCustomersAsync();
    Task<ResultModel> UpdateCustomerAsync(CustomerEditRequestModel request);
}
