/*
 * Gives callers a RequestStatus instead of an exception for each API call. Every method asks
 * ApiCallerFactory for a caller bound to the named endpoint and runs one POST or GET. Any thrown
 * exception, including a null reply, becomes an Error status that carries only the exception
 * message. Statuses returned by the caller pass through unchanged, so an HTTP failure keeps the
 * caller's fuller detail.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.DTOs;
using Nop.Core.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services
{
    public class CreateApiRequest : ICreateApiRequest
    {
        private readonly ApiCallerFactory _apiCallerFactory;

        // NOP implicit constructor for main NOP app objects
        public CreateApiRequest(ApiCallerFactory apiCallerFactory)
        {
            _apiCallerFactory = apiCallerFactory;
        }

        // explicit constructor for tasks, which takes the factory from the engine
        public CreateApiRequest() : this(EngineContext.Current.Resolve<ApiCallerFactory>()) { }

        /// <summary>
        /// Chooses the operation from obj: a non-null obj is posted with Insert, and otherwise a
        /// GET runs through GetSingle. For a value type T, obj is never null, so
        /// CallApi&lt;int&gt;(name) with the default 0 posts 0 instead of reading.
        /// </summary>
        public RequestStatus<T> CallApi<T>(string apiEndpointName, T obj = default)
        {
            try
            {
                var caller = _apiCallerFactory.GetMeCaller<T>(apiEndpointName);
                if (obj != null)
                {
                    var response = caller.Insert(obj);
                    if (response != null)
                    {
                        return response;
                    }
                    else
                    {
                        throw new Exception($"ApiCaller returned null on Insert operation");
                    }
                }
                else
                {
                    var response = caller.GetSingle();
                    if (response != null)
                    {
                        return response;
                    }
                    else
                    {
                        throw new Exception($"ApiCaller returned null on GetSingle operation");
                    }
                }
            }
            catch (Exception ex)
            {
                var errorStatus = new RequestStatus<T>(default(T));
                errorStatus.Status.ActionResult = ActionStatusResult.Error;
                errorStatus.Status.ErrorDetail = ex.Message;
                return errorStatus;
            }
        }

        /// <summary>
        /// Completes synchronously despite the Task return type: the request finishes before the
        /// method returns, and the status comes back in an already completed task.
        /// </summary>
        public async Task<RequestStatus<TResponse>> CallApiPost<TRequest, TResponse>(string apiEndpointName, TRequest request)
        {
            try
            {
                var caller = _apiCallerFactory.GetMeCaller<TRequest>(apiEndpointName);
                if (request != null)
                {
                    var response = caller.Insert<TRequest, TResponse>(request);
                    if (response != null)
                    {
                        // ToResponseStatus copies the result and error detail into a new status.
                        // The data is already a TResponse, so it is kept.
                        return response.ToResponseStatus<TResponse>();
                    }
                    else
                    {
                        throw new Exception($"ApiCaller returned null on Insert operation");
                    }
                }
                else
                {
                    // A null request is refused before any call is made and, through the catch
                    // below, comes back as an Error status with this message.
                    throw new ArgumentNullException(nameof(request), "Request object cannot be null for POST operations");
                }
            }
            catch (Exception ex)
            {
                return CreateErrorStatus<TResponse>(ex);
            }
        }

        public RequestStatus<TResponse> CallApiGet<TResponse>(string apiEndpointName)
        {
            try
            {
                var caller = _apiCallerFactory.GetMeCaller<TResponse>(apiEndpointName);
                var response = caller.GetSingle();
                if (response != null)
                {
                    return response;
                }
                else
                {
                    throw new Exception($"ApiCaller returned null on GetSingle operation");
                }
            }
            catch (Exception ex)
            {
                return CreateErrorStatus<TResponse>(ex);
            }
        }

        /// <summary>
        /// Builds the failure status used by CallApiPost and CallApiGet: default data, an Error
        /// result and the exception message as the detail.
        /// </summary>
        private RequestStatus<T> CreateErrorStatus<T>(Exception ex)
        {
            var errorStatus = new RequestStatus<T>(default(T));
            errorStatus.Status.ActionResult = ActionStatusResult.Error;
            errorStatus.Status.ErrorDetail = ex.Message;
            return errorStatus;
        }
    }
}
