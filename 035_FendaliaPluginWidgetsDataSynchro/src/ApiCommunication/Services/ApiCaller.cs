/*
 * Sealed concrete caller: all request behaviour comes from WebBaseApiCaller, and the constructor
 * only forwards its three arguments.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.DTOs;

namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services
{
    public sealed class ApiCaller<T> : WebBaseApiCaller<T>
    {
        public ApiCaller(string apiUrl, string authorization, string endpointMethod) : base(apiUrl, authorization, endpointMethod) { }
    }
}
