/*
 * Sends JSON requests to a remote API through WebRequest and wraps each reply in a RequestStatus.
 * The server URL and Authorization header are fixed at construction, and each call goes to the
 * endpoint name given then, except TestConnection. CreateWebRequest serves all typed calls: it
 * serializes any body, deserializes the reply and maps failures to an Error status.
 * GetSingleString repeats those steps but keeps the raw text. Network and HTTP failures come back
 * as statuses rather than exceptions.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.DTOs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Fendalia.Plugin.Widgets.DataSynchronization.ApiCommunication.Services
{
    public abstract class WebBaseApiCaller<TObject> : IApiCaller<TObject>
    {
        protected readonly string apiServer;
        protected readonly string baseAuthorization;
        protected string EndPointMethodName;

        public WebBaseApiCaller(string apiUrl, string authorization, string endpointMethodName)
        {
            apiServer = apiUrl;
            baseAuthorization = authorization;
            EndPointMethodName = endpointMethodName;
        }

        /// <summary>
        /// Joins url to apiServer with one slash, so base X and url Orders give X/Orders. The
        /// Authorization header value is sent exactly as given.
        /// </summary>
        protected RequestStatus<T> CreateWebRequest<T>(string url, SendingMethods method, object objectToSend)
        {
            var request = WebRequest.Create(apiServer + "/" + url);
            // Timeout is in milliseconds: 15 * 60 = 900 seconds, and times 1000 that is 900000 ms,
            // fifteen minutes.
            int timeout = 15 * 60;
            request.Timeout = timeout * 1000;
            request.Method = method.ToString();
            request.Headers.Add("Authorization", this.baseAuthorization);
            request.ContentType = "application/json";
            request.ContentLength = 0;

            var responseText = string.Empty;
            T returnObj = default;
            try
            {
                // Any non-null object is sent as a UTF-8 JSON body, whatever the method.
                // ContentLength is replaced with the byte count before the stream is opened, as
                // HttpWebRequest requires.
                if (objectToSend != null)
                {
                    string json = JsonConvert.SerializeObject(objectToSend);
                    byte[] objToPostArray = Encoding.UTF8.GetBytes(json);
                    request.ContentLength = objToPostArray.Length;
                    request.GetRequestStream().Write(objToPostArray, 0, objToPostArray.Length);
                };

                // For an HTTP error status, GetResponse throws WebException, whose Response still
                // holds the server's body for the catch below.
                using (var response = request.GetResponse())
                using (var streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    responseText = streamReader.ReadToEnd();
                    // Goes through the virtual Deserialize, so a subclass can change parsing. A
                    // JSON error lands in the general catch as an Error status.
                    returnObj = Deserialize<T>(responseText);
                    var returnValue = new RequestStatus<T>(returnObj);
                    returnValue.Status.ActionResult = ActionStatusResult.Succes;
                    return returnValue;
                }
            }
            catch (WebException ex)
            {
                // The server's error body, when present, is appended after the exception text so
                // the remote message is kept. The returned data is default.
                responseText = ReadResponseStreamToEndOrNull(ex);
                var returnValue = new RequestStatus<T>(default(T));
                returnValue.Status.ActionResult = ActionStatusResult.Error;
                if (string.IsNullOrEmpty(responseText))
                {
                    returnValue.Status.ErrorDetail = ex.ToString();
                }
                else
                {
                    returnValue.Status.ErrorDetail = $"{ex.ToString()}{Environment.NewLine}-- response error: --{Environment.NewLine}{responseText}";
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                var returnValue = new RequestStatus<T>(default(T));
                returnValue.Status.ActionResult = ActionStatusResult.Error;
                returnValue.Status.ErrorDetail = ex.ToString();
                return returnValue;
            }
        }

        /// <summary>
        /// Reads the body of a failed response, or returns empty when there was no response. If
        /// reading itself fails, that exception's stack trace is returned as the text.
        /// </summary>
        internal static string ReadResponseStreamToEndOrNull(WebException webException)
        {
            try
            {
                if (webException.Response == null)
                {
                    return string.Empty;
                }
                using (var response = webException.Response)
                using (var streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                return ex.StackTrace;
            }
        }

        protected virtual T Deserialize<T>(string respons)
        {
            return JsonConvert.DeserializeObject<T>(respons);
        }

        /// <summary>
        /// Uses the fixed TestConnection path rather than EndPointMethodName, always as a GET.
        /// </summary>
        public virtual RequestStatus<ConnectionTestDTO> TestConnection()
        {
            return CreateWebRequest<ConnectionTestDTO>("TestConnection", SendingMethods.GET, null);
        }

        public virtual RequestStatus<TObject[]> Get()
        {
            return CreateWebRequest<TObject[]>(EndPointMethodName, SendingMethods.GET, null);
        }

        /// <summary>
        /// Filtered reads are POSTs that carry the Filter as JSON. The unfiltered overloads are
        /// GETs with no body.
        /// </summary>
        public virtual RequestStatus<TObject[]> Get(Filter filter)
        {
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

        /// <summary>
        /// Posts request but reads the reply as TResponse, for endpoints whose answer has a
        /// different type from the body sent.
        /// </summary>
        public virtual RequestStatus<TResponse> Insert<TRequest, TResponse>(TRequest request)
        {
            return CreateWebRequest<TResponse>(EndPointMethodName, SendingMethods.POST, request);
        }

        /// <summary>
        /// Same setup and error mapping as CreateWebRequest, but always a GET with no body. The
        /// reply is kept as raw text instead of being deserialized.
        /// </summary>
        public virtual RequestStatus<string> GetSingleString()
        {
            var request = WebRequest.Create(apiServer + "/" + EndPointMethodName);
            int timeout = 15 * 60;
            request.Timeout = timeout * 1000;
            request.Method = SendingMethods.GET.ToString();
            request.Headers.Add("Authorization", this.baseAuthorization);
            request.ContentType = "application/json";
            request.ContentLength = 0;

            var responseText = string.Empty;
            try
            {
                using (var response = request.GetResponse())
                using (var streamReader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    responseText = streamReader.ReadToEnd();
                    var returnValue = new RequestStatus<string>(responseText);
                    returnValue.Status.ActionResult = ActionStatusResult.Succes;
                    return returnValue;
                }
            }
            catch (WebException ex)
            {
                responseText = ReadResponseStreamToEndOrNull(ex);
                // Unlike CreateWebRequest, the error body is also returned as the data, not only
                // in ErrorDetail. Failures other than WebException give an empty string.
                var returnValue = new RequestStatus<string>(responseText);
                returnValue.Status.ActionResult = ActionStatusResult.Error;
                if (string.IsNullOrEmpty(responseText))
                {
                    returnValue.Status.ErrorDetail = ex.ToString();
                }
                else
                {
                    returnValue.Status.ErrorDetail = $"{ex.ToString()}{Environment.NewLine}-- response error: --{Environment.NewLine}{responseText}";
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                var returnValue = new RequestStatus<string>("");
                returnValue.Status.ActionResult = ActionStatusResult.Error;
                returnValue.Status.ErrorDetail = ex.ToString();
                return returnValue;
            }
        }
    }
}
