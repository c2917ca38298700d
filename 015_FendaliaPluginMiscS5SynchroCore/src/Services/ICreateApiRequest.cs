/*
 * Declares a service that calls a named API endpoint, through a generic call, an asynchronous POST
 * with separate request and response types, or a GET, each returning a request status.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs.Items;
using Newtonsoft.Json;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Services;

/// <summary>
/// Create api object
/// </summary>
public interface ICreateApiRequest
{
    public RequestStatus<T> CallApi<T>(string apiEndpointName, T obj = default(T)); 

    public Task<RequestStatus<TResponse>> CallApiPost<TRequest, TResponse>(string apiEndpointName, TRequest request);

    public RequestStatus<TResponse> CallApiGet<TResponse>(string apiEndpointName);
}
