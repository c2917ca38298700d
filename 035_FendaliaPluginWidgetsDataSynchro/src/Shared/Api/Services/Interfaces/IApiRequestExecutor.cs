/*
 * Calls an API endpoint chosen by name and wraps the result in a RequestStatus; only the POST call
 * is asynchronous, while the generic call and GET return synchronously.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs;
using Nop.Core.Domain.Logging;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces
{
    public interface IApiRequestExecutor
    {
        RequestStatus<T> CallApi<T>(string apiEndpointName, T obj = default);

        Task<RequestStatus<TResponse>> CallApiPost<TRequest, TResponse>(string apiEndpointName, TRequest request);

        RequestStatus<TResponse> CallApiGet<TResponse>(string apiEndpointName);
    }
}
