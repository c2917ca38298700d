/*
 * Wraps the DPD GeoAPI endpoints for listing customer addresses, creating shipments, printing
 * labels, parcel tracking, pickup orders and a connection test, plus a separate parcel-shop
 * lookup. Most methods load DPDSettings for the active store scope, or for a given store id in
 * CreateShipmentAsync. They then build the URL from GeoApiURL and send ApiKey in the x-api-key
 * header. On a non-success status these methods throw an Exception carrying the status code and
 * response text; otherwise they deserialize JSON with Newtonsoft. Some calls set the key in the
 * shared client's default headers and others on the request message. The connection test and the
 * parcel-shop lookup use fresh clients from the factory instead.
 */
using Fendalia.Plugin.Shipping.DPD.Api.DTO;
using Fendalia.Plugin.Shipping.DPD.Infrastructure;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.DPD.Services.Helpers;
using Fendalia.Plugin.Shipping.DPD.Services.Interfaces;
using Nop.Core;
using Nop.Services.Configuration;
using Newtonsoft.Json;
using System.Net;

namespace Fendalia.Plugin.Shipping.DPD.Services;
public class DPDApiService : IDPDApiService
{
    /// <summary>
    /// One injected client serves every call on this instance. Several methods rewrite its default
    /// headers before sending.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly IStoreContext _storeContext;
    private readonly ISettingService _settingService;
    private readonly IHttpClientFactory _httpClientFactory;

    public DPDApiService(HttpClient httpClient, IStoreContext storeContext, ISettingService settingService, IHttpClientFactory httpClientFactory)
    {
        _httpClient = httpClient;
        _storeContext = storeContext;
        _settingService = settingService;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Requests the addresses registered for the configured ClientNumber and returns them as parsed
    /// from the JSON list.
    /// </summary>
    public async Task<List<DPDGetAccountResponse>> GetDpdAccountsAsync()
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        // Clearing first stops the key from being appended a second time when the same client is
        // reused across calls.
        _httpClient.DefaultRequestHeaders.Clear();
        _httpClient.DefaultRequestHeaders.Add("x-api-key", dpdSettings.ApiKey);

        // Trimming a trailing slash keeps the joined path from containing a double slash.
        var baseUrl = dpdSettings.GeoApiURL?.TrimEnd('/');

        var response = await _httpClient.GetAsync(baseUrl + $"/customers/{dpdSettings.ClientNumber}/addresses");

        // The body is read before the status check so that a failure message can include it.
        var responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {responseBody}");
        }

        return JsonConvert.DeserializeObject<List<DPDGetAccountResponse>>(responseBody);
    }

    public async Task<List<DPDCreateShipmentResponse>> CreateShipmentAsync(DPDCreateShipmentRequest shipment, int? storeId = null)
    {
        // An explicit storeId lets a caller pick the store's settings; without one, the active
        // store scope is used.
        var storeScope = storeId ?? await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        _httpClient.DefaultRequestHeaders.Clear();
        _httpClient.DefaultRequestHeaders.Add("x-api-key", dpdSettings.ApiKey);

        // serializace do JSON
        var content = new StringContent(
            JsonConvert.SerializeObject(new[] { shipment }, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            }),
            System.Text.Encoding.UTF8,
            "application/json");

        var baseUrl = dpdSettings.GeoApiURL?.TrimEnd('/');

        // The body is a JSON array holding the single shipment, with null properties left out. The
        // reply is parsed as a list.
        var response = await _httpClient.PostAsync(baseUrl + "/shipments", content);

        var responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {responseBody}");
        }

        var result = JsonConvert.DeserializeObject<List<DPDCreateShipmentResponse>>(responseBody);
        return result;
    }

    public async Task<byte[]> GenerateLabelPdfAsync(string trackingNumber)
    {
        // A blank or whitespace number also throws ArgumentNullException, not only null.
        if (string.IsNullOrWhiteSpace(trackingNumber))
            throw new ArgumentNullException(nameof(trackingNumber));

        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        // The label layout in this body is fixed and does not depend on settings, unlike the
        // multi-label call below.
        var content = new StringContent(
            JsonConvert.SerializeObject(
                new
                {
                    format = "PDF",
                    paperSize = new
                    {
                        format = "A4",
                        inch = 4,
                        marginTop = 0
                    }
                },
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }),
            System.Text.Encoding.UTF8,
            "application/json");

        var baseUrl = dpdSettings.GeoApiURL?.TrimEnd('/');
        using var request = new HttpRequestMessage(
            HttpMethod.Post, baseUrl + $"/parcels/{trackingNumber}/labels");

        // The key goes on this request message rather than the shared default headers.
        request.Headers.Add("x-api-key", dpdSettings.ApiKey);
        request.Content = content;

        var response = await _httpClient.SendAsync(request);
        var responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {responseBody}");

        // By default SendAsync buffers the whole response. That lets the body be read as text for
        // errors and then again as bytes here.
        return await response.Content.ReadAsByteArrayAsync();
    }

    public async Task<DPDSingleParcelTrackingResponse> FetchShipmentStatusFromApiAsync(string shipmentApiID)
    {
        var storeId = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var shippingSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeId);

        // The parcel is addressed by its API id, written with an id- prefix in the path.
        var url = shippingSettings.GeoApiURL + $"/parcels/id-{shipmentApiID}/tracking";

        _httpClient.DefaultRequestHeaders.Clear();
        _httpClient.DefaultRequestHeaders.Add("x-api-key", shippingSettings.ApiKey);

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        var responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {responseBody}");
        }
        return JsonConvert.DeserializeObject<DPDSingleParcelTrackingResponse>(responseBody);
    }

    /// <summary>
    /// Checks the URL, client number and API key in that order, returning the first missing one's
    /// resource key without any network call. Only then does it probe the /me endpoint.
    /// </summary>
    public async Task<TestConnectionResult> TestGeoApiAsync(CancellationToken ct = default)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        // Null becomes empty, and surrounding whitespace and a trailing slash are removed, so a
        // URL made only of spaces counts as missing.
        var baseUrl = (dpdSettings.GeoApiURL ?? string.Empty).Trim().TrimEnd('/');
        if (string.IsNullOrWhiteSpace(baseUrl))
            return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.NoUrl");

        if (string.IsNullOrWhiteSpace(dpdSettings.ClientNumber))
            return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.NoClientNumber");

        if (string.IsNullOrWhiteSpace(dpdSettings.ApiKey))
            return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.NoApiKey");

        // 401 = špatný API key; 200 = OK; jiné = unexpected
        var probeUrl = $"{baseUrl}/me";

        // A fresh client keeps the 8 second timeout and these headers off the shared client used
        // by the other methods.
        var http = _httpClientFactory.CreateClient();
        http.Timeout = TimeSpan.FromSeconds(8);

        http.DefaultRequestHeaders.Clear();
        http.DefaultRequestHeaders.Add("x-api-key", dpdSettings.ApiKey);
        http.DefaultRequestHeaders.Add("Accept", "application/json");

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, probeUrl);
            using var res = await http.SendAsync(req, ct);

            if (res.StatusCode == HttpStatusCode.OK)
                return TestConnectionResult.Success();

            // Both 401 and 403 are reported as a bad API key. Any other status falls through with
            // its number and name, for example 404 and NotFound.
            if (res.StatusCode == HttpStatusCode.Unauthorized || res.StatusCode == HttpStatusCode.Forbidden)
                return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.BadApiKey");

            return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.HttpFail", (int)res.StatusCode, res.StatusCode.ToString());
        }
        catch (TaskCanceledException)
        {
            return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.Timeout");
        }
        catch (Exception ex)
        {
            // Any other failure, such as a DNS or TLS error, is turned into a result carrying the
            // exception type name and message and is never rethrown.
            return TestConnectionResult.Fail("Plugins.Shipping.DPD.Connection.Exception", ex.GetType().Name, ex.Message);
        }
    }

    /// <summary>
    /// One PDF with the labels of all given parcels, laid out by the label settings.
    /// </summary>
    public async Task<byte[]> GenerateMultiplePdfLabelsAsync(IEnumerable<string> parcelNumbers)
    {
        // A null list is treated as empty and blank numbers are dropped. If nothing is left, an
        // empty array is returned without calling the API.
        var numbers = (parcelNumbers ?? []).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
        if (numbers.Count == 0)
            return [];

        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        // Print type comes from the defaults, and the print properties are built by the label
        // helper from the store's settings.
        var content = new StringContent(
            JsonConvert.SerializeObject(new
            {
                parcelNumbers = numbers,
                printType = DPDDefaults.Print_Type,
                printProperties = DpdLabelHelper.BuildPrintProperties(dpdSettings)
            }),
            System.Text.Encoding.UTF8,
            "application/json");

        var baseUrl = dpdSettings.GeoApiURL?.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/parcels/labels");
        request.Headers.Add("x-api-key", dpdSettings.ApiKey);
        request.Content = content;

        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {await response.Content.ReadAsStringAsync()}");

        return await response.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// The orders are serialized as given, nulls included, and error replies are reduced through
    /// ReadErrorMessage.
    /// </summary>
    public async Task<IList<DPDCreatePickupOrderResponseItem>> CreatePickupOrdersAsync(IEnumerable<DPDCreatePickupOrderRequest> orders)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        var content = new StringContent(JsonConvert.SerializeObject(orders), System.Text.Encoding.UTF8, "application/json");

        var baseUrl = dpdSettings.GeoApiURL?.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/pickup-orders");
        request.Headers.Add("x-api-key", dpdSettings.ApiKey);
        request.Content = content;

        var response = await _httpClient.SendAsync(request);
        var responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {ReadErrorMessage(responseBody)}");

        return JsonConvert.DeserializeObject<List<DPDCreatePickupOrderResponseItem>>(responseBody);
    }

    /// <summary>
    /// Sends a DELETE for the given pickup order id and parses the reply body on success.
    /// </summary>
    public async Task<DPDCancelPickupOrderResponse> CancelPickupOrderAsync(long pickupOrderId)
    {
        var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
        var dpdSettings = await _settingService.LoadSettingAsync<DPDSettings>(storeScope);

        var baseUrl = dpdSettings.GeoApiURL?.TrimEnd('/');
        using var request = new HttpRequestMessage(HttpMethod.Delete, baseUrl + $"/pickup-orders/{pickupOrderId}");
        request.Headers.Add("x-api-key", dpdSettings.ApiKey);

        var response = await _httpClient.SendAsync(request);
        var responseBody = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
            throw new Exception($"DPD GeoAPI error ({response.StatusCode}): {ReadErrorMessage(responseBody)}");

        return JsonConvert.DeserializeObject<DPDCancelPickupOrderResponse>(responseBody);
    }

    /// <summary>
    /// The parcel-shop lookup is a public service apart from the GeoAPI, so no key is sent.
    /// </summary>
    public async Task<DPDPickupPointDetailDTO> GetParcelShopByIdAsync(string parcelShopId, string lang = null, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(parcelShopId))
            throw new ArgumentNullException(nameof(parcelShopId));

        // The id is trimmed and URL-escaped. Lang is appended only when it is not null, so an
        // empty string still reaches the normalizing helper.
        var url = $"{DPDDefaults.PickupPointDetailBaseUrl}?id={Uri.EscapeDataString(parcelShopId.Trim())}";
        if (lang != null)
            url += $"&lang={LangHelper.NormalizeDpdPickupLang(lang)}";

        var http = _httpClientFactory.CreateClient();
        using var response = await http.GetAsync(url, ct);
        var responseBody = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
            throw new Exception($"DPD parcel shop error ({response.StatusCode}): {StringHelper.Truncate(responseBody, 500)}");

        return JsonConvert.DeserializeObject<DPDPickupPointDetailDTO>(responseBody);
    }

    /// <summary>
    /// The error body's message and description when it has them, else the body itself.
    /// </summary>
    private static string ReadErrorMessage(string responseBody)
    {
        try
        {
            // A body that is not JSON makes Newtonsoft throw a JsonException subclass, which is
            // caught below and falls back to the truncated body.
            var error = JsonConvert.DeserializeObject<DPDGeoApiErrorResponse>(responseBody);
            if (!string.IsNullOrWhiteSpace(error?.Message))
                return $"{error.Code} {error.Message} {error.Description}".Trim();
        }
        catch (JsonException)
        {
        }

        // Reached when parsing failed or the parsed error has no message.
        return StringHelper.Truncate(responseBody, 500);
    }
}
