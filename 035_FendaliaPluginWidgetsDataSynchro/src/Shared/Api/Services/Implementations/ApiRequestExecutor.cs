using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Factories;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Nop.Core.Infrastructure;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Implementations;

/// <summary>
/// Implementation of API request execution using the API caller factory
/// </summary>
public class ApiRequestExecutor : IApiRequestExecutor
{
    private readonly MS5ExternalApiClientFactory _apiCallerFactory;

    public ApiRequestExecutor(MS5ExternalApiClientFactory apiCallerFactory)
    {
        _apiCallerFactory = apiCallerFactory;
    }

    /// <summary>
    /// For tasks that build the executor themselves; the factory comes from the engine.
    /// </summary>
    public ApiRequestExecutor() : this(EngineContext.Current.Resolve<MS5ExternalApiClientFactory>())
    {
    }

    /// <summary>
    /// Execute API request using the existing API caller infrastructure
    /// </summary>
    /// <typeparam name="T">Type of the request object</typeparam>
    /// <param name="apiEndpointName">Name of the API endpoint configuration</param>
    /// <param name="obj">Object to send in the request</param>
    /// <returns>Request status with response</returns>
    public RequestStatus<T> CallApi<T>(string apiEndpointName, T? obj = default)
    {
        // Every failure, including a null result from the client, comes back as an error
        // RequestStatus and is never thrown to the caller.
        try
        {
            // Use the existing API caller factory to get the appropriate caller
            var apiCaller = _apiCallerFactory.GetApiClient<T>(apiEndpointName);
            
            // A non-null object means POST, and null or default means GET; for a value type T the
            // default is not null, so it is posted.
            if (obj != null)
            {
                // Insert operation (POST)
                var result = apiCaller.Insert(obj);
                // A null result is turned into an exception so that the catch block reports it in
                // the same way as other failures.
                return result ?? throw new Exception("ApiCaller returned null on Insert operation");
            }
            else
            {
                // GetSingle operation (GET)
                var result = apiCaller.GetSingle();
                return result ?? throw new Exception("ApiCaller returned null on GetSingle operation");
            }
        }
        catch (Exception e)
        {
            return CreateErrorStatus<T>(e);
        }
    }

    /// <summary>
    /// Execute a POST request that sends a request object and returns a response object
    /// </summary>
    /// <typeparam name="TRequest">Type of the request object</typeparam>
    /// <typeparam name="TResponse">Type of the response object</typeparam>
    /// <param name="apiEndpointName">Name of the API endpoint configuration</param>
    /// <param name="request">Request object to send</param>
    /// <returns>Request status with response</returns>
    public async Task<RequestStatus<TResponse>> CallApiPost<TRequest, TResponse>(
        string apiEndpointName, 
        TRequest request)
    {
        try
        {
            // Use the existing API caller factory to get the appropriate caller
            var apiCaller = _apiCallerFactory.GetApiClient<TRequest>(apiEndpointName);
            
            // A null request is rejected, but through the catch block, so the caller gets an error
            // status and no exception.
            if (request != null)
            {
                // Insert operation (POST) with generic response
                var result = apiCaller.Insert<TRequest, TResponse>(request);
                // The client result is converted to the response type after the insert.
                return result != null ? result.ToResponseStatus<TResponse>() : throw new Exception("ApiCaller returned null on Insert operation");
            }
            else
            {
                throw new ArgumentNullException(nameof(request), "Request object cannot be null for POST operations");
            }
        }
        catch (Exception e)
        {
            return CreateErrorStatus<TResponse>(e);
        }
    }

    /// <summary>
    /// Execute a GET request that returns a response object without a request body
    /// </summary>
    /// <typeparam name="TResponse">Type of the response object</typeparam>
    /// <param name="apiEndpointName">Name of the API endpoint configuration</param>
    /// <returns>Request status with response</returns>
    public RequestStatus<TResponse> CallApiGet<TResponse>(string apiEndpointName)
    {
        try
        {
            // Use the existing API caller factory to get the appropriate caller
            var apiCaller = _apiCallerFactory.GetApiClient<TResponse>(apiEndpointName);
            
            // GetSingle operation (GET)
            var result = apiCaller.GetSingle();
            return result ?? throw new Exception("ApiCaller returned null on GetSingle operation");
        }
        catch (Exception e)
        {
            return CreateErrorStatus<TResponse>(e);
        }
    }

    /// <summary>
    /// Create an error request status
    /// </summary>
    /// <typeparam name="T">Type of the response</typeparam>
    /// <param name="e">The exception that occurred</param>
    /// <returns>Error request status</returns>
    private RequestStatus<T> CreateErrorStatus<T>(Exception e)
    {
        // The error status carries default(T), so callers must check ActionResult before reading
        // the value.
        return new RequestStatus<T>((T)default)
        {
            Status = { 
                ActionResult = ActionStatusResult.Error, 
                ErrorDetail = e.Message 
            }
        };
    }
}
