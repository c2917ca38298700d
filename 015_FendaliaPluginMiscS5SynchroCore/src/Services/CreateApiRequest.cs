/*
 * Service layer over ApiCallerFactory. Each call builds a caller for the named endpoint and runs
 * one GET or POST. Any exception or null result is returned as a RequestStatus marked Error with
 * the exception message, instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;

namespace Fendalia.Plugin.Misc.S5SynchroCore.Services
{
    public class CreateApiRequest : ICreateApiRequest
    {
        private readonly ApiCallerFactory _apiCallerFactory;

        public CreateApiRequest(ApiCallerFactory apiCallerFactory)
        {
            _apiCallerFactory = apiCallerFactory;
        }

        public CreateApiRequest(){ }
        
        /// <summary>
        /// The obj argument selects the verb: non-null posts it through Insert, and null issues a
        /// GET through GetSingle. For a value type T the default is never null, so
        /// CallApi&lt;int&gt;("x") posts 0.
        /// </summary>
        public RequestStatus<T> CallApi<T>(string apiEndpointName, T obj = default)
        {
            try
            {
                var caller = _apiCallerFactory.GetMeCaller<T>(apiEndpointName);
                if (obj != null)
                {
                    var result = caller.Insert(obj);
                    if (result != null)
                        return result;

                    throw new Exception("ApiCaller returned null on Insert operation");
                }
                else
                {
					var result = caller.GetSingle();
                    if (result != null)
                        return result;

					throw new Exception("ApiCaller returned null on GetSingle operation");
				}

            }
            catch (Exception e)
            {
                // Only e.Message is kept here, while failures caught inside WebBaseApiCaller carry
                // the full exception text.
                return new RequestStatus<T>(default)
                {
                    Status = {ActionResult = ActionStatusResult.Error, ErrorDetail = e.Message}
                };
            }
        }

		public async Task<RequestStatus<TResponse>> CallApiPost<TRequest, TResponse>(string apiEndpointName, TRequest request)
		{
			try
			{
				// The caller is typed by the request, and the two-type Insert overload
				// deserializes the reply as TResponse.
				var caller = _apiCallerFactory.GetMeCaller<TRequest>(apiEndpointName);
				
				if (request != null)
				{
					var result = caller.Insert<TRequest, TResponse>(request);
					if (result != null)
						return result.ToResponseStatus<TResponse>();
					
					throw new Exception("ApiCaller returned null on Insert operation");
				}
				else
				{
					// Because this is thrown inside the try, a null request comes back as an Error
					// status.
					throw new ArgumentNullException(nameof(request), "Request object cannot be null for POST operations");
				}
			}
			catch (Exception e)
			{
				return CreateErrorStatus<TResponse>(e);
			}
		}

		public RequestStatus<TResponse> CallApiGet<TResponse>(string apiEndpointName)
		{
			try
			{
				var caller = _apiCallerFactory.GetMeCaller<TResponse>(apiEndpointName);
				// Always a bodiless GET to the endpoint, with the reply deserialized as TResponse.
				var result = caller.GetSingle();
				
				if (result != null)
					return result;

				throw new Exception("ApiCaller returned null on GetSingle operation");
			}
			catch (Exception e)
			{
				return CreateErrorStatus<TResponse>(e);
			}
		}

		// Helper method to create error status
		private RequestStatus<T> CreateErrorStatus<T>(Exception e)
		{
			return new RequestStatus<T>(default)
			{
				Status = { ActionResult = ActionStatusResult.Error, ErrorDetail = e.Message }
			};
		}
	}
}
