/*
 * Concrete MS5 client with no behavior of its own; it only passes URL, Authorization value and
 * endpoint name to the base client.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Implementations;

public sealed class MS5ExternalApiClient<T> : ExternalApiClient<T>
{
    public MS5ExternalApiClient (string apiUrl, string authorization, string endpointMethodName) : base(apiUrl, authorization, endpointMethodName)
    {
    }
}
