/*
 * Performs the HTTP work for the API callers. Each typed call goes through CreateWebRequest, which
 * joins the base address and endpoint name, sends an optional JSON body and deserializes the reply
 * with Newtonsoft. Reads without a filter use GET; filtered reads and inserts use POST with the
 * filter or object as the body. Transport and deserialization errors are returned as an Error
 * status with detail text, and for HTTP errors the server's reply body is appended.
 * GetSingleString repeats the same steps but returns the raw text.
 */
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Fendalia.Plugin.Misc.S5SynchroCore
{
	public abstract class WebBaseApiCaller<TObject> : IApiCaller<TObject>
	{
		protected readonly string apiServer;
		protected readonly string baseAuthorization;
		/// <summary>
		/// Endpoint segment used by every call except TestConnection, which uses its own fixed
		/// name.
		/// </summary>
		protected string EndPointMethodName;

		public WebBaseApiCaller(string apiUrl, string authorization, string endpointMethodName)
		{
			apiServer = apiUrl;
			baseAuthorization = authorization;
			EndPointMethodName = endpointMethodName;
		}


		protected RequestStatus<T> CreateWebRequest<T>(string url, SendingMethods method, object objectToSend)
		{
			// The pieces are joined with a slash, so base "B" and endpoint "Orders" give
			// "B/Orders"; a base ending in a slash would produce a double slash.
			var request = WebRequest.Create(apiServer + "/" + url);
			// 15 * 60 = 900 seconds, so Timeout is 900000 ms, applied to GetRequestStream and
			// GetResponse.
			int timeoutSec = 15 * 60; //download next data
			request.Timeout = timeoutSec * 1000;
			// The SendingMethods member name becomes the HTTP verb, so its members must be spelled
			// exactly like the verbs.
			request.Method = method.ToString();
			request.Headers.Add("Authorization", baseAuthorization);
			request.ContentType = "application/json";
			// Zero is kept for bodiless requests and replaced by the byte count when a body is
			// written.
			request.ContentLength = 0;
			string response = string.Empty;

			try
			{
				if (objectToSend != null)
				{
					//REQUEST BODY
					string postData = JsonConvert.SerializeObject(objectToSend);
					// The length is counted in UTF-8 bytes, not characters, so "é" counts as 2.
					var data = Encoding.UTF8.GetBytes(postData);
					request.ContentLength = data.Length;
					// The body must be written before GetResponse, which sends the request.
					request.GetRequestStream().Write(data, 0, data.Length);
				}
				using (WebResponse webResponse = request.GetResponse())
				{
					var headers = webResponse.Headers;
					using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
					{
						response = reader.ReadToEnd();
						// Deserialization runs inside the try, so malformed JSON ends in the
						// general catch with an Error status.
						RequestStatus<T> result =
							new RequestStatus<T>(Deserialize<T>(response)) { Status = { ActionResult = ActionStatusResult.Succes } };
						return result;
					}
				}
			}
			catch (WebException webException)
			{
				// HTTP error codes arrive as a WebException with the server's reply attached;
				// reading that body lets the error text include what the server said.
				response = ReadResponseStreamToEndOrNull(webException);
				var result = new RequestStatus<T>(default) { Status = { ActionResult = ActionStatusResult.Error } };
				if (string.IsNullOrEmpty(response))
				{
					result.Status.ErrorDetail = webException.ToString();
				}
				else
				{
					result.Status.ErrorDetail = webException.ToString() + Environment.NewLine + "-- response error: --" + Environment.NewLine + response;
				}
				return result;
			}
			catch (Exception e)
			{
				// Non-web failures keep the full exception text, including the stack trace.
				return new RequestStatus<T>(default) { Status = { ActionResult = ActionStatusResult.Error, ErrorDetail = e.ToString() } };
			}
		}
		/// <summary>
		/// Despite its name, it returns an empty string rather than null when there is no response.
		/// If reading fails, it returns that failure's stack trace, which callers then append as
		/// the response text. The using declarations dispose the attached response.
		/// </summary>
		internal static string ReadResponseStreamToEndOrNull(WebException webException)
		{
			try
			{
				if (webException.Response == null) { return string.Empty; }
				using var response = webException.Response;
				using var stream = response.GetResponseStream();
				using var reader = new StreamReader(stream);
				return reader.ReadToEnd();
			}
			catch (Exception e)
			{
				return e.StackTrace;
			}
		}

		protected virtual T Deserialize<T>(string respons)
		{
			return JsonConvert.DeserializeObject<T>(respons);
		}

		public virtual RequestStatus<ConnectionTestDTO> TestConnection()
		{
			// Ignores EndPointMethodName: it always sends a GET to the fixed TestConnection path
			// and deserializes the reply as ConnectionTestDTO.
			return CreateWebRequest<ConnectionTestDTO>("TestConnection", SendingMethods.GET, null);
		}

		public virtual RequestStatus<TObject[]> Get()
		{
			return CreateWebRequest<TObject[]>(EndPointMethodName, SendingMethods.GET, null);
		}

		public virtual RequestStatus<TObject[]> Get(Filter filter)
		{
			// Filtered reads use POST because the Filter travels in the request body.
			return CreateWebRequest<TObject[]>(EndPointMethodName, SendingMethods.POST, filter);
		}

		public virtual RequestStatus<TObject> GetSingle()
		{
			return CreateWebRequest<TObject>(EndPointMethodName, SendingMethods.GET, null);
		}

		public virtual RequestStatus<TObject> GetSingle(Filter filter)
		{
			return CreateWebRequest<TObject>(EndPointMethodName, SendingMethods.POST, filter);
		}

		public virtual RequestStatus<TObject> Update(TObject request)
		{
			throw new NotImplementedException();
		}

		public virtual IEnumerable<RequestStatus<TObject>> Update(IEnumerable<TObject> request)
		{
			throw new NotImplementedException();
		}

		public virtual RequestStatus<TObject> Insert(TObject request)
		{
			return CreateWebRequest<TObject>(EndPointMethodName, SendingMethods.POST, request);
		}

		public virtual RequestStatus<TResponse> Insert<TRequest, TResponse>(TRequest request)
		{
			// The body is TRequest but the reply is deserialized as TResponse, so the endpoint may
			// answer with a different shape.
			return CreateWebRequest<TResponse>(EndPointMethodName, SendingMethods.POST, request);
		}

		/// <summary>
		/// Returns the reply body as raw text without deserializing it.
		/// </summary>
		public virtual RequestStatus<string> GetSingleString()
		{
			var apiUri = apiServer + "/" + EndPointMethodName;
			var request = WebRequest.Create(apiUri);
			int timeoutSec = 15 * 60; //download next data
			request.Timeout = timeoutSec * 1000;
			request.Method = SendingMethods.GET.ToString();
			request.Headers.Add("Authorization", baseAuthorization);
			request.ContentType = "application/json";
			request.ContentLength = 0;

			string response = string.Empty;

			try
			{
				using (WebResponse webResponse = request.GetResponse())
				{
					var headers = webResponse.Headers;
					using (StreamReader reader = new StreamReader(webResponse.GetResponseStream()))
					{
						response = reader.ReadToEnd();
						RequestStatus<string> result =
							new RequestStatus<string>(response) { Status = { ActionResult = ActionStatusResult.Succes } };
						return result;
					}
				}
			}
			catch (WebException webException)
			{
				response = ReadResponseStreamToEndOrNull(webException);
				// Unlike CreateWebRequest, the error body (or an empty string) is also returned as
				// DataObjects.
				var result = new RequestStatus<string>(response) { Status = { ActionResult = ActionStatusResult.Error } };
				if (string.IsNullOrEmpty(response))
				{
					result.Status.ErrorDetail = webException.ToString();
				}
				else
				{
					result.Status.ErrorDetail = webException.ToString() + Environment.NewLine + "-- response error: --" + Environment.NewLine + response;
				}
				return result;
			}
			catch (Exception e)
			{
				return new RequestStatus<string>("") { Status = { ActionResult = ActionStatusResult.Error, ErrorDetail = e.ToString() } };
			}
		}
	}
}
