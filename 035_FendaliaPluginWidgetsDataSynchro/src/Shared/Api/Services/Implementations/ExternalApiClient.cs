/*
 * Base client for a JSON HTTP API. Each call sends a request to apiServer + "/" + a method name
 * with a fixed Authorization header and wraps the outcome in a RequestStatus. The typed read and
 * insert methods all go through CreateWebRequest. GetSingleString repeats the same setup but
 * returns the raw body instead of deserializing it. Errors raised while sending or reading become
 * an Error status instead of propagating. Both Update overloads always throw
 * NotSupportedException.
 */
using System.Net;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.DTOs;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Enums;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Interfaces;
using Newtonsoft.Json;

namespace Fendalia.Plugin.Widgets.DataSynchronization.Shared.Api.Services.Implementations;

public abstract class ExternalApiClient<TObject> : IExternalApiClient<TObject>
{
    /// <summary>
    /// Joined to each method name with a single '/', so a trailing slash here produces a doubled
    /// slash in the URL.
    /// </summary>
    protected readonly string apiServer;
    protected readonly string baseAuthorization;
    /// <summary>
    /// Path segment used by Get, GetSingle and both Insert overloads. TestConnection ignores it.
    /// </summary>
    protected string EndPointMethodName;

    public ExternalApiClient(string apiUrl, string authorization, string endpointMethodName)
    {
        apiServer = apiUrl;
        baseAuthorization = authorization;
        EndPointMethodName = endpointMethodName;    
    }

    /// <summary>
    /// Returns a status on every failure and never throws, writing the body included.
    /// </summary>
    protected RequestStatus<T> CreateWebRequest<T>(string url, SendingMethods method, object? objectToSend)
    {
        var request = (HttpWebRequest)WebRequest.Create(apiServer + "/" + url);
        // The timeout is in milliseconds: 900 * 1000 = 900000, which is 15 minutes.
        request.Timeout = Convert.ToInt32(900 * 1000);
        request.Method = method.ToString();
        request.Headers.Add("Authorization", baseAuthorization);
        request.ContentType = "application/json";
        // Zero suits bodiless GET calls. It is overwritten below when a body is sent.
        request.ContentLength = 0;

        var response = string.Empty;
        try
        {
            if (objectToSend != null)
            {
                string objectAsJson = JsonConvert.SerializeObject(objectToSend);
                var data = System.Text.Encoding.UTF8.GetBytes(objectAsJson);
                // HttpWebRequest requires the length to be set before the request stream is
                // opened, so this must come before GetRequestStream.
                request.ContentLength = data.Length;
                request.GetRequestStream().Write(data, 0, data.Length);
            }
            // HttpWebRequest throws WebException for non-success status codes, so error responses
            // land in the WebException branch.
            using var webResponse = (HttpWebResponse)request.GetResponse();
            var responseHeader = webResponse.Headers;
            using var responseReder = new StreamReader(webResponse.GetResponseStream());
            response = responseReder.ReadToEnd();

            // The body goes through the virtual Deserialize, so a subclass can change how the
            // value is parsed.
            return new RequestStatus<T>(Deserialize<T>(response))
            { Status = { ActionResult = ActionStatusResult.Succes } };

        }
        catch (WebException z)
        {
            // If the server sent a body with its error status, that body is appended to the
            // exception text. For example, a 400 with JSON details produces the exception, a
            // separator line, then the JSON.
            response = ReadResponseStreamToEndOrNull(z);
            var backResult = new RequestStatus<T>((T)default)
            {
                Status =
                    {
                        ActionResult = ActionStatusResult.Error,
                        ErrorDetail = string.IsNullOrEmpty(response)? z.ToString(): $"{z}{Environment.NewLine}-- response error: --{Environment.NewLine}{response}"
                    }
            };

            return backResult;
        }
        catch (Exception e)
        {
            // Any other failure, such as a serialization or deserialization error, also becomes an
            // Error status with a default value.
            return new RequestStatus<T>((T)default) { Status = { ActionResult = ActionStatusResult.Error, ErrorDetail = e.ToString() } };
        }
    }

    /// <summary>
    /// Returns an empty string when the exception carries no response. Otherwise it returns the
    /// full body and disposes the response. If reading the body fails, it returns that failure's
    /// stack trace, which callers then treat as the response text.
    /// </summary>
    internal static string ReadResponseStreamToEndOrNull(WebException webException)
    {
        try
        {
            if (webException.Response == null)
            {
                return string.Empty;
            }

            using var webResponse = webException.Response;
            using var responseStream = webResponse.GetResponseStream();
            using var streamReader = new StreamReader(responseStream);
            return streamReader.ReadToEnd();
        }
        catch(Exception streamReadException)
        {
            return streamReadException.StackTrace;
        }
    }

    /// <summary>
    /// Uses Newtonsoft.Json defaults. An empty body or the JSON literal null produces null or the
    /// type's default.
    /// </summary>
    protected virtual T Deserialize<T>(string respons)
    {
        return JsonConvert.DeserializeObject<T>(respons);
    }

    /// <summary>
    /// Always targets the fixed "TestConnection" path, whatever endpoint the client was built for.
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
    /// The filter overloads send the filter as a JSON body, so they use POST rather than GET.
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
        throw new NotSupportedException("Update is not supported by this client");
    }

    public virtual IEnumerable<RequestStatus<TObject>> Update(IEnumerable<TObject> request)
    {
        throw new NotSupportedException("Update is not supported by this client");
    }

    public virtual RequestStatus<TObject> Insert(TObject request)
    {
        return CreateWebRequest<TObject>(EndPointMethodName, SendingMethods.POST, request);
    }

    /// <summary>
    /// Sends a value of one type and deserializes the response as another, for endpoints whose
    /// reply differs from the request.
    /// </summary>
    public virtual RequestStatus<TResponse> Insert<TRequest, TResponse>(TRequest request)
    {
        return CreateWebRequest<TResponse>(EndPointMethodName, SendingMethods.POST, request);
    }
    
    public virtual RequestStatus<string> GetSingleString()
    {
        // Same request setup as CreateWebRequest, but without a body or deserialization.
        var request = (HttpWebRequest)WebRequest.Create(apiServer + "/" + EndPointMethodName);
        request.Timeout = Convert.ToInt32(900 * 1000);
        request.Method = SendingMethods.GET.ToString();
        request.Headers.Add("Authorization", baseAuthorization);
        request.ContentType = "application/json";
        request.ContentLength = 0;
        var response = string.Empty;
        try
        {
            using var webResponse = (HttpWebResponse)request.GetResponse();
            var responseHeader = webResponse.Headers;
            using var responseReder = new StreamReader(webResponse.GetResponseStream());
            response = responseReder.ReadToEnd();

            return new RequestStatus<string>(response) 
                { Status = { ActionResult = ActionStatusResult.Succes } };

        }
        catch (WebException z)
        {
            response = ReadResponseStreamToEndOrNull(z);
            // Unlike CreateWebRequest, the error status also carries the error body as its value,
            // not a default.
            var backResult = new RequestStatus<string>(response)
            {
                Status = 
                {
                    ActionResult = ActionStatusResult.Error,
                    ErrorDetail = string.IsNullOrEmpty(response)? z.ToString(): $"{z.ToString()}{Environment.NewLine}-- response error: --{Environment.NewLine}{response}"
                }
            };            
            return backResult;
        }
        catch (Exception e)
        {
            return new RequestStatus<string>("") { Status = { ActionResult = ActionStatusResult.Error, ErrorDetail = e.ToString() } };
        }
    }
}
