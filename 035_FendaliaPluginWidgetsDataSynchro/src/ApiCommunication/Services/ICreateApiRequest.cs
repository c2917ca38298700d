/*
 * Request helper contract implemented by CreateApiRequest: CallApi picks POST or GET by whether an
 * object is given, while CallApiPost and CallApiGet fix the method.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services
{
    public interface ICreateApiRequest
    {
        RequestStatus<T> CallApi<T>(string apiEndpointName, T obj = default);
        Task<RequestStatus<TResponse>> CallApiPost<TRequest, TResponse>(string apiEndpointName, TRequest request);
        RequestStatus<TResponse> CallApiGet<TResponse>(string apiEndpointName);
    }
}
