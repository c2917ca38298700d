/*
 * Service contract with two Execute overloads: one takes an endpoint name and returns a string,
 * the other awaits a customer batch and returns a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.S5SynchroCustomer.DTOs;
using Microsoft.AspNetCore.Http;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Services;

public interface ISynchroCustomerJobService
{
    string Execute(string endpointName);
    Task<bool> Execute(IEnumerable<CustomerDTO> customers);
}
