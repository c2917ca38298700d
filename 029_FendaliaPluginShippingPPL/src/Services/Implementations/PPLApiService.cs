/*
 * Wraps the PPL REST API for the shipping plugin. Most public methods follow one pattern: load
 * PPLSettings for the active store scope, build a URL from ApiUrl with its trailing slash removed,
 * get a bearer token through GetAccessTokenAsync, and send the request with the same language,
 * correlation and log-level headers. The token and its expiry are the only state shared between
 * calls, and they stay cached in instance fields until shortly before the token lapses. Shipments
 * and orders are submitted as batches whose id comes from the Location header of a 201 response;
 * callers can then poll batch status, fetch a PDF label, track, cancel or read code lists. Most
 * failures surface as exceptions carrying the status and body, while CancelShipmentAsync and
 * TestApiAsync report failures in a result object instead.
 */
using Fendalia.Plugin.Shipping.PPL.Api.DTOs;
using Fendalia.Plugin.Shipping.PPL.Infrastructure.Settings;
using Fendalia.Plugin.Shipping.PPL.Models.DTOs;
using Fendalia.Plugin.Shipping.PPL.Services.Helpers;
using Fendalia.Plugin.Shipping.PPL.Services.Interfaces;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Logging;
using System.Text;


namespace Fendalia.Plugin.Shipping.PPL.Services.Implementations
{
    /// <summary>
    /// Keeps the token cache below as mutable instance state, so every call made through the same
    /// instance reuses one token until its computed expiry passes.
    /// </summary>
    public class PPLApiService : IPPLApiService
    {
        private readonly HttpClient _httpClient;
        private readonly IStoreContext _storeContext;
        private readonly ISettingService _settingService;
        private readonly ILogger _logger;

        /// <summary>
        /// Cached bearer token; null until the first successful login in GetAccessTokenAsync.
        /// </summary>
        private string? _accessToken;
        /// <summary>
        /// UTC moment after which the cached token is no longer reused. MinValue makes any cached
        /// value count as expired, so the first call always logs in.
        /// </summary>
        private DateTime _tokenExpiration = DateTime.MinValue;

        public PPLApiService(
            HttpClient httpClient,
            IStoreContext storeContext,
            ISettingService settingService,
            ILogger logger)
        {
            _httpClient = httpClient;
            _storeContext = storeContext;
            _settingService = settingService;
            _logger = logger;
        }

        /// <summary>
        /// Returns the cached token while it is non-empty and not yet expired. Otherwise it posts
        /// client credentials to the login endpoint, stores the new token with an expiry shortened
        /// by one minute, and returns it. Every other API method calls this before sending its own
        /// request, so login errors surface from those methods as the exception thrown here.
        /// </summary>
        private async Task<string> GetAccessTokenAsync()
        {
            // Both conditions are required: an empty token string is treated the same as no token,
            // even if the expiry lies in the future.
            if (!string.IsNullOrEmpty(_accessToken) && DateTime.UtcNow < _tokenExpiration)
            {
                return _accessToken;
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var currentStore = await _storeContext.GetCurrentStoreAsync();

            // If ApiUrl is null, the null-conditional yields null, and the concatenation then
            // produces only the path "/login/getAccessToken".
            var requestUrl = settings.ApiUrl?.TrimEnd('/') + "/login/getAccessToken";

            var clientId = settings.ClientID;
            var clientSecret = settings.ClientSecret;

            var request = new HttpRequestMessage(HttpMethod.Post, requestUrl);

            // Form-encoded client-credentials grant with a fixed scope of "myapi2". No
            // Authorization header is set, because the credentials travel in the body.
            request.Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("scope", "myapi2")
            });

            var response = await _httpClient.SendAsync(request);
            var responseBody = await response.Content.ReadAsStringAsync();

            // A failed login throws before the cache fields are touched, so the previous, already
            // expired values remain and the next call tries to log in again.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"PPL auth failed ({response.StatusCode}): {responseBody}");
            }

            var result = JsonConvert.DeserializeObject<PPLTokenResponse>(responseBody);

            // If the body deserializes to null, reading AccessToken throws a
            // NullReferenceException here and nothing is cached.
            _accessToken = result.AccessToken;
            // The token is treated as expired 60 seconds early. Example: ExpiresIn 1800 means
            // reuse for 1740 seconds from now. With ExpiresIn of 60 or less, the expiry is at or
            // before now, so the very next call logs in again.
            _tokenExpiration = DateTime.UtcNow.AddSeconds(result.ExpiresIn - 60);

            return _accessToken;
        }

        /// <summary>
        /// Fetches the customer's registered addresses with a GET and throws on any non-success
        /// status.
        /// </summary>
        public async Task<List<PPLCustomerAddressResponse>> GetCustomerAddressesAsync()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var configURL = settings.ApiUrl?.TrimEnd('/');

            var url = configURL + "/customer/address";

            // The token is requested only after the URL is built, so an empty ApiUrl is not
            // rejected here; it produces a URL made of just the path.
            var accessToken = await GetAccessTokenAsync();

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            // The same three headers are added by every API call in this class. X-Correlation-ID
            // gets a fresh GUID for each request, so separate calls never share an id.
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            using var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"PPL API error ({response.StatusCode}): {content}");
            }

            // Returns null when the body is the JSON literal null, so callers should not assume a
            // non-null list.
            var result = JsonConvert.DeserializeObject<List<PPLCustomerAddressResponse>>(content);
            return result;
        }

        /// <summary>
        /// Serializes the shipment, posts it to /shipment/batch, and returns the batch id parsed
        /// from the Location header of a 201 response. Any other status is logged and thrown.
        /// Callers typically pass the returned id to GetShipmentBatchStatusAsync or
        /// WaitForShipmentNumberAsync to learn the shipment number.
        /// </summary>
        public async Task<string> CreateShipmentAsync(PPLCreateShipmentRequest shipment)
        {
            // Konfigurace z Fendalia Shippingu
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var pplSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            // Základní URL s opravou portu a endpointu
            var configURL = pplSettings.ApiUrl?.TrimEnd('/');
            // A missing URL is rejected here before any token request or serialization happens.
            if (string.IsNullOrWhiteSpace(configURL))
            {
                throw new Exception("PPL API URL is not configured.");
            }

            // Použit správný endpoint /shipment/batch
            var requestUrl = configURL + "/shipment/batch";

            var advancedLogging = pplSettings.AdvancedLoggingEnabled;

            // Property names become camelCase, null properties are omitted, and the converter
            // added below writes enums as their names instead of numbers. Example: a property
            // ReferenceId with value null is left out entirely; with a value it is written as
            // "referenceId".
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };
            jsonSerializerSettings.Converters.Add(new StringEnumConverter());

            var json = JsonConvert.SerializeObject(shipment, jsonSerializerSettings);

            // The token is fetched after serialization, so a serialization error is thrown before
            // any network call is made.
            var accessToken = await GetAccessTokenAsync();

            using var request = new HttpRequestMessage(HttpMethod.Post, requestUrl)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            // ADVANCED LOGGING – outgoing request to /shipment/batch
            if (advancedLogging)
            {
                // Logs the ClientID but not the secret. The payload goes through
                // StringHelper.Truncate with a limit of 4000.
                await _logger.InformationAsync($"PPL API - creating shipment. Url='{requestUrl}', " +
                    $"ClientId='{pplSettings.ClientID}', Payload={StringHelper.Truncate(json, 4000)}");
            }

            HttpResponseMessage response;
            string responseBody;

            // Transport failures such as DNS errors or timeouts are logged together with the
            // exception and then rethrown with "throw;", which keeps the original stack trace.
            try
            {
                response = await _httpClient.SendAsync(request);
                responseBody = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("PPL API - HTTP error while calling /shipment/batch.", ex);
                throw;
            }

            // ADVANCED LOGGING – response (regardless of success)
            if (advancedLogging)
            {
                await _logger.InformationAsync($"PPL API - response from /shipment/batch: Status={(int)response.StatusCode} {response.StatusCode}, " +
                    $"Body={StringHelper.Truncate(responseBody, 4000)}");
            }

            // PPL /shipment/batch vrací:
            // 201 Created + Location se BatchId
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                // Only 201 Created counts as success; a 200 or any other 2xx falls through to the
                // error branch below.
                var locationHeader = response.Headers.Location?.ToString();

                if (!string.IsNullOrEmpty(locationHeader) &&
                    Uri.TryCreate(locationHeader, UriKind.Absolute, out var locationUri))
                {
                    var batchId = locationUri.Segments.Last().Trim('/');

                    if (advancedLogging)
                    {
                        await _logger.InformationAsync($"PPL API - shipment batch created successfully. BatchId='{batchId}'.");
                    }

                    return batchId;
                }

                // Created, ale nenašel se BatchId v Location
                await _logger.ErrorAsync("PPL API - BatchId was not found in the Location header.");

                // A 201 without a usable absolute Location still throws, so a caller never
                // receives an empty batch id.
                throw new Exception("BatchId was not found in the Location header.");
            }

            // Jakýkoliv jiný status => chyba
            var errorMessage = $"PPL API error ({response.StatusCode}): {responseBody}";
            // Every non-201 status is logged and thrown with the same message, which includes the
            // status name and the raw body.
            await _logger.ErrorAsync(errorMessage);

            throw new Exception(errorMessage);
        }

        /// <summary>
        /// Downloads the label for a batch and returns it only if the bytes start with the PDF
        /// signature. Non-success statuses throw with the numeric code and the body.
        /// </summary>
        public async Task<byte[]> GenerateLabelAsync(string batchID)
        {
            // Whitespace-only ids are rejected too, with ArgumentNullException rather than
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(batchID))
            {
                throw new ArgumentNullException(nameof(batchID));
            }

            // URL z nastavení pluginu
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var plgsettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var configURL = plgsettings.ApiUrl?.TrimEnd('/');
            // The batch id goes into the path as given, and limit=1&offset=0 asks for the first
            // label only.
            var requestUrl = configURL + "/shipment/batch/" + batchID + "/label?limit=1&offset=0";

            var accessToken = await GetAccessTokenAsync();

            using var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            // ResponseHeadersRead makes SendAsync return as soon as the headers arrive; the body
            // is read afterwards, either as an error text or as the full byte array.
            using var resp = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            if (!resp.IsSuccessStatusCode)
            {
                var err = await resp.Content.ReadAsStringAsync();
                throw new Exception($"PPL API error {(int)resp.StatusCode}: {err}");
            }

            // The whole label is buffered in memory before the signature check.
            var bytes = await resp.Content.ReadAsByteArrayAsync();

            // Raní kontrola PDF hlavičky: "%PDF-"
            if (bytes.Length >= 5 &&
                bytes[0] == 0x25 && // %
                bytes[1] == 0x50 && // P
                bytes[2] == 0x44 && // D
                bytes[3] == 0x46 && // F
                bytes[4] == 0x2D) // -
            {
                // Success requires at least five bytes matching "%PDF-". A shorter body, or a 200
                // response carrying JSON or HTML, reaches the throw below instead.
                return bytes;
            }

            throw new Exception("Odpověď není PDF (chybí %PDF-).");
        }

        /// <summary>
        /// Posts a cancel request for a shipment number and reports the outcome in
        /// PPLCancelShipmentResponse instead of throwing on HTTP failure. Argument and token errors
        /// still throw, because they occur outside the try block.
        /// </summary>
        public async Task<PPLCancelShipmentResponse> CancelShipmentAsync(string shipmentNumber)
        {
            if (string.IsNullOrWhiteSpace(shipmentNumber))
            {
                throw new ArgumentNullException(nameof(shipmentNumber));
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var accessToken = await GetAccessTokenAsync();

            var apiUrl = settings.ApiUrl?.TrimEnd('/');
            // The shipment number is inserted into the path as given; no request body is sent.
            var url = $"{apiUrl}/shipment/{shipmentNumber}/cancel";

            using var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            try
            {
                var response = await _httpClient.SendAsync(request);
                var content = await response.Content.ReadAsStringAsync();

                // Success mirrors IsSuccessStatusCode, so any 2xx counts. ErrorMessage is null on
                // success and combines the status with the body otherwise; the body is kept in
                // ResponseContent in both cases.
                return new PPLCancelShipmentResponse
                {
                    Success = response.IsSuccessStatusCode,
                    ResponseContent = content,
                    StatusCode = response.StatusCode,
                    ErrorMessage = response.IsSuccessStatusCode
                        ? null
                        : $"API returned {response.StatusCode}: {content}"
                };
            }
            catch (Exception ex)
            {
                // Transport exceptions are turned into a failed result with StatusCode 0, the
                // default of the enum, and no ResponseContent, so callers must check Success
                // rather than the status code.
                return new PPLCancelShipmentResponse
                {
                    Success = false,
                    ErrorMessage = "Exception while calling PPL cancel API: " + ex.Message,
                    StatusCode = default(HttpStatusCode)
                };
            }
        }

        /// <summary>
        /// Looks up one shipment by number and returns its tracking record, throwing on any
        /// non-success status.
        /// </summary>
        public async Task<PPLShipmentTrackingResponse> GetShipmentTrackingAsync(string shipmentNumber)
        {
            if (string.IsNullOrWhiteSpace(shipmentNumber))
            {
                throw new ArgumentNullException(nameof(shipmentNumber));
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var apiUrl = settings.ApiUrl?.TrimEnd('/');

            var accessToken = await GetAccessTokenAsync();

            // The shipment number is URL-encoded because it goes into the query string; Limit=1
            // asks for a single record.
            var query = $"ShipmentNumbers={WebUtility.UrlEncode(shipmentNumber)}&Limit=1&Offset=0";
            var url = $"{apiUrl}/shipment?{query}";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"PPL API error ({response.StatusCode}): {content}");
            }

            var list = JsonConvert.DeserializeObject<List<PPLShipmentTrackingResponse>>(content);
            // Returns only the first element. The result is null when the list is empty or when
            // the body is the JSON literal null.
            return list?.FirstOrDefault();
        }

        /// <summary>
        /// Reads the status code list for the store's configuration, throwing on any non-success
        /// status.
        /// </summary>
        public async Task<List<PPLStatusCodeDto>> GetAllStatusCodesAsync()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var apiUrl = settings.ApiUrl?.TrimEnd('/');
            var accessToken = await GetAccessTokenAsync();

            // Asks for a single page of at most 1000 entries starting at offset 0; no further
            // pages are requested.
            var url = $"{apiUrl}/codelist/status?Limit=1000&Offset=0";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"PPL API error ({response.StatusCode}): {content}");
            }

            var result = JsonConvert.DeserializeObject<List<PPLStatusCodeDto>>(content);
            return result;
        }

        /// <summary>
        /// Reads the shipment phase code list with the same single-page request and the same error
        /// handling as GetAllStatusCodesAsync.
        /// </summary>
        public async Task<List<PPLShipmentPhaseDTO>> GetAllShipmentPhasesAsync()
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var apiUrl = settings.ApiUrl?.TrimEnd('/');
            var accessToken = await GetAccessTokenAsync();

            var url = $"{apiUrl}/codelist/shipmentPhase?Limit=1000&Offset=0";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"PPL API error ({response.StatusCode}): {content}");
            }

            var result = JsonConvert.DeserializeObject<List<PPLShipmentPhaseDTO>>(content);
            return result;
        }

        /// <summary>
        /// Reads the current state of a batch created by CreateShipmentAsync. Any non-success
        /// status throws, which WaitForShipmentNumberAsync relies on to detect attempts that should
        /// be retried.
        /// </summary>
        public async Task<PPLShipmentBatchStatusResponse> GetShipmentBatchStatusAsync(string batchId)
        {
            if (string.IsNullOrWhiteSpace(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var apiUrl = settings.ApiUrl?.TrimEnd('/');
            var accessToken = await GetAccessTokenAsync();

            var url = $"{apiUrl}/shipment/batch/{batchId}";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"PPL API error ({response.StatusCode}): {content}");
            }

            var result = JsonConvert.DeserializeObject<PPLShipmentBatchStatusResponse>(content);
            return result;
        }

        /// <summary>
        /// Periodicky dotazuje status batche, dokud není dostupné PPL ShipmentNumber nebo dokud nedojde čas.
        /// </summary>
        /// <param name="batchId">ID batche z PPL API.</param>
        /// <param name="maxAttempts">Maximální počet pokusů (každý po delayMs ms).</param>
        /// <param name="delayMs">Prodleva mezi dotazy.</param>
        public async Task<PPLShipmentBatchStatusResponse> WaitForShipmentNumberAsync(string batchId, int maxAttempts = 20, int delayMs = 3000)
        {
            if (string.IsNullOrWhiteSpace(batchId))
            {
                throw new ArgumentNullException(nameof(batchId));
            }

            // Kept across attempts: if a later attempt throws, the response from the last attempt
            // that succeeded is what gets returned.
            PPLShipmentBatchStatusResponse? result = null;

            // With the defaults of 20 attempts and 3000 ms, there are at most 19 delays, so
            // roughly 57 seconds of waiting plus request time. If maxAttempts is 0 or less, the
            // loop never runs and null is returned.
            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                // Zkusíme načíst status batche;
                // případné chyby při prvních dotazech (až 500) ignorujeme = počkáme a zkusíme znovu.
                try
                {
                    // The bare catch swallows every exception, including login failures, so an
                    // invalid configuration shows up only as a null or incomplete result after all
                    // attempts.
                    result = await GetShipmentBatchStatusAsync(batchId);
                }
                catch
                {
                    // schováme chybu a zkusíme znovu po prodlevě
                }

                // Only the first item of the batch is checked. A batch whose first item has no
                // shipmentNumber keeps polling even if later items already have one.
                if (!string.IsNullOrWhiteSpace(result?.items?.FirstOrDefault()?.shipmentNumber))
                {
                    // Máme přiřazené shipmentNumber, můžeme skončit
                    return result;
                }

                // No delay follows the last attempt, so the method returns right after the final
                // request.
                if (attempt < maxAttempts)
                {
                    await Task.Delay(delayMs);
                }
            }

            // Vrátíme poslední známý stav (status API dosud neposkytl ShipmentNumber)
            return result;
        }

        /// <summary>
        /// Otestuje spojení s PPL API bez odeslání reálné zásilky.
        ///
        /// Postup: nejprve ověří, že v nastavení jsou vyplněná všechna
        /// povinná pole (URL, ClientID, ClientSecret). Pak zkusí získat
        /// OAuth token (chyba = špatné přihlašovací údaje),
        /// a nakonec pošle GET /codelist/status?Limit=1&amp;Offset=0.
        /// </summary>
        public async Task<TestConnectionResult> TestApiAsync(
            System.Threading.CancellationToken ct = default)
        {
            // Checks the connection in three stages: local settings, token retrieval, and one
            // authorized GET. Each failure is returned as TestConnectionResult.Fail with a
            // resource key and optional arguments, so nothing is thrown to the caller.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var apiUrl = (settings.ApiUrl ?? string.Empty).Trim().TrimEnd('/');

            // ----- 1) validace lokálních hodnot -----
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                // The checks run in order URL, ClientID, ClientSecret; only the first missing
                // value is reported.
                return TestConnectionResult.Fail("Plugins.Shipping.PPL.Connection.NoUrl");
            }
            if (string.IsNullOrWhiteSpace(settings.ClientID))
            {
                return TestConnectionResult.Fail("Plugins.Shipping.PPL.Connection.NoClientId");
            }
            if (string.IsNullOrWhiteSpace(settings.ClientSecret))
            {
                return TestConnectionResult.Fail("Plugins.Shipping.PPL.Connection.NoClientSecret");
            }

            // ----- 2) získání access tokenu (ověří ClientID + ClientSecret) -----
            string accessToken;
            try
            {
                // If a valid token is still cached, no login request is made, so this stage only
                // verifies the credentials when the cache is empty or expired. The cancellation
                // token is not passed into this call.
                accessToken = await GetAccessTokenAsync();
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as TaskCanceledException. This catch must
                // stay before the general one, because the compiler rejects a more specific catch
                // placed after a catch of Exception.
                return TestConnectionResult.Fail("Plugins.Shipping.PPL.Connection.Timeout");
            }
            catch (Exception e)
            {
                // The exception type name and message are passed as arguments for the resource
                // text, for example the PPL auth failed message thrown by GetAccessTokenAsync with
                // its status and body.
                return TestConnectionResult.Fail(
                    "Plugins.Shipping.PPL.Connection.AuthFailed",
                    e.GetType().Name, e.Message);
            }

            // ----- 3) ověřovací call: codelist/status -----
            var url = $"{apiUrl}/codelist/status?Limit=1&Offset=0";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            try
            {
                // The cancellation token is honored only for this verification request; cancelling
                // it also ends in the Timeout result below.
                using var response = await _httpClient.SendAsync(request, ct);

                // Only 200 OK counts as success; other 2xx statuses fall through to the HttpFail
                // result.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return TestConnectionResult.Success();
                }

                // 401/403 - považujeme za "špatné přihlašovací údaje"
                if (response.StatusCode == HttpStatusCode.Unauthorized
                    || response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // 401 and 403 can happen even after a token was obtained, for example when the
                    // token lacks access to this endpoint.
                    return TestConnectionResult.Fail("Plugins.Shipping.PPL.Connection.BadCredentials");
                }

                // Passes the numeric code and the enum name, for example 404 and "NotFound".
                return TestConnectionResult.Fail(
                    "Plugins.Shipping.PPL.Connection.HttpFail",
                    (int)response.StatusCode, response.StatusCode.ToString());
            }
            catch (TaskCanceledException)
            {
                return TestConnectionResult.Fail("Plugins.Shipping.PPL.Connection.Timeout");
            }
            catch (Exception e)
            {
                return TestConnectionResult.Fail(
                    "Plugins.Shipping.PPL.Connection.Exception",
                    e.GetType().Name, e.Message);
            }
        }

        /// <summary>
        /// PPL API - POST /order/batch
        /// Odesílá dávku čekajících objednávek do PPL systému.
        /// Úspěch: 201 Created + Location header s batchId.
        /// Chyba: ostatní statusy, tělo se zkusí přečíst jako problem+json.
        /// </summary>
        public async Task<string> CreateOrderBatchAsync(PPLOrderBatchRequest batchRequest)
        {
            // Follows the same flow as CreateShipmentAsync against /order/batch. The difference is
            // that a non-201 response is first read as problem+json, so the thrown message carries
            // the API's detail or title when one is present.
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var pplSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var configURL = pplSettings.ApiUrl?.TrimEnd('/');
            if (string.IsNullOrWhiteSpace(configURL))
            {
                throw new Exception("PPL API URL is not configured.");
            }

            // Validated after the URL check but before serialization and login, so an empty batch
            // causes no network traffic. A null request, null Orders, and an empty list are all
            // rejected.
            if (batchRequest == null || batchRequest.Orders == null || batchRequest.Orders.Count == 0)
            {
                throw new ArgumentException("Order batch request must contain at least one order.", nameof(batchRequest));
            }

            var requestUrl = configURL + "/order/batch";
            var advancedLogging = pplSettings.AdvancedLoggingEnabled;

            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };
            jsonSerializerSettings.Converters.Add(new StringEnumConverter());

            var json = JsonConvert.SerializeObject(batchRequest, jsonSerializerSettings);

            var accessToken = await GetAccessTokenAsync();

            using var request = new HttpRequestMessage(HttpMethod.Post, requestUrl)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            if (advancedLogging)
            {
                await _logger.InformationAsync($"PPL API - creating order batch. Url='{requestUrl}', " +
                    $"ClientId='{pplSettings.ClientID}', Payload={StringHelper.Truncate(json, 4000)}");
            }

            HttpResponseMessage response;
            string responseBody;

            try
            {
                response = await _httpClient.SendAsync(request);
                responseBody = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("PPL API - HTTP error while calling /order/batch.", ex);
                throw;
            }

            if (advancedLogging)
            {
                await _logger.InformationAsync($"PPL API - response from /order/batch: Status={(int)response.StatusCode} {response.StatusCode}, " +
                    $"Body={StringHelper.Truncate(responseBody, 4000)}");
            }

            // 201 Created - batchId v Location headeru
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                var locationHeader = response.Headers.Location?.ToString();

                if (!string.IsNullOrEmpty(locationHeader)
                    && Uri.TryCreate(locationHeader, UriKind.Absolute, out var locationUri))
                {
                    var batchId = locationUri.Segments.Last().Trim('/');

                    if (advancedLogging)
                    {
                        await _logger.InformationAsync($"PPL API - order batch created successfully. BatchId='{batchId}'.");
                    }

                    return batchId;
                }

                await _logger.ErrorAsync("PPL API - BatchId was not found in the Location header for /order/batch.");
                throw new Exception("BatchId was not found in the Location header.");
            }

            // ostatní statusy - parsujeme problem+json
            var errorDetails = TryParseErrorDetails(responseBody);
            // Null when the body is empty, is not a JSON object, or is the JSON literal null;
            // those cases use the fallback message below.
            if (errorDetails != null)
            {
                // Prefers Detail, then Title, then the raw body. Any JSON object deserializes,
                // even one without these fields, so a body like {"foo":1} ends up reporting the
                // raw body here.
                var memento = errorDetails.Detail ?? errorDetails.Title ?? responseBody;
                var formatted = $"PPL API /order/batch error ({(int)response.StatusCode}): {memento}";
                await _logger.ErrorAsync(formatted);
                throw new Exception(formatted);
            }

            // The fallback uses the status name, while the problem+json message above uses the
            // numeric code.
            var fallbackMessage = $"PPL API error ({response.StatusCode}): {responseBody}";
            await _logger.ErrorAsync(fallbackMessage);
            throw new Exception(fallbackMessage);
        }

        /// <summary>
        /// Pokusi se rozparsovat tělo odpovědi jako problem+json.
        /// Pokud se to nepodaří, vrátí null.
        /// </summary>
        private static PPLOrderErrorDetails TryParseErrorDetails(string responseBody)
        {
            // Whitespace-only bodies return null without attempting to parse.
            if (string.IsNullOrWhiteSpace(responseBody))
            {
                return null;
            }

            try
            {
                // Any deserialization error, such as plain text or a JSON array, is caught below
                // and mapped to null, so this helper never throws.
                return JsonConvert.DeserializeObject<PPLOrderErrorDetails>(responseBody);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// PPL API – POST /order/cancel
        /// Zruší čekající objednávku.
        /// Úspěch: 200 OK nebo 202 Accepted.
        /// Chyba: ostatní statusy.
        /// </summary>
        public async Task CancelOrderAsync(PPLCancelOrderRequest requestModel)
        {
            // Cancels a pending order identified by customer and/or order reference, sending the
            // references in the query and only the optional note in the body. Returns normally on
            // 200 or 202 and throws on everything else.
            if (requestModel == null)
            {
                throw new ArgumentNullException(nameof(requestModel));
            }

            var hasOrderRef = !string.IsNullOrWhiteSpace(requestModel.OrderReference);
            var hasCustomerRef = !string.IsNullOrWhiteSpace(requestModel.CustomerReference);
            // At least one reference is required; when both are present, both are sent.
            if (!hasOrderRef && !hasCustomerRef)
            {
                throw new ArgumentException(
                    "Either OrderReference or CustomerReference must be provided.",
                    nameof(requestModel));
            }

            // URL z nastavení pluginu (stejný pattern jako CancelShipmentAsync)
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var pplSettings = await _settingService.LoadSettingAsync<PPLSettings>(storeScope);

            var configURL = pplSettings.ApiUrl?.TrimEnd('/');
            if (string.IsNullOrWhiteSpace(configURL))
            {
                throw new Exception("PPL API URL is not configured.");
            }

            var advancedLogging = pplSettings.AdvancedLoggingEnabled;

            // Query parametry (v těle se posílá jen Note)
            var baseUrl = $"{configURL}/order/cancel";
            // Values are trimmed before being added, and QueryHelpers.AddQueryString URL-encodes
            // them when appending them to baseUrl.
            var queryParams = new Dictionary<string, string>();
            if (hasCustomerRef)
            {
                queryParams["customerReference"] = requestModel.CustomerReference.Trim();
            }
            if (hasOrderRef)
            {
                queryParams["orderReference"] = requestModel.OrderReference.Trim();
            }
            var url = QueryHelpers.AddQueryString(baseUrl, queryParams);

            // A blank or whitespace-only note becomes null, which the Ignore setting below drops,
            // so the body is then just "{}"; otherwise the body is {"note":"..."} with the note
            // trimmed.
            var bodyModel = new
            {
                note = string.IsNullOrWhiteSpace(requestModel.Note) ? null : requestModel.Note.Trim()
            };

            // No StringEnumConverter is added here, since the anonymous body holds only a string.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new CamelCaseNamingStrategy()
                }
            };

            var json = JsonConvert.SerializeObject(bodyModel, jsonSerializerSettings);

            var accessToken = await GetAccessTokenAsync();

            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            request.Headers.Add("Accept-Language", "cs-CZ");
            request.Headers.Add("X-Correlation-ID", Guid.NewGuid().ToString());
            request.Headers.Add("X-LogLevel", "Information");

            if (advancedLogging)
            {
                await _logger.InformationAsync($"PPL API - cancel order. Url='{url}', " +
                    $"Payload={StringHelper.Truncate(json, 4000)}");
            }

            HttpResponseMessage response;
            string responseBody;

            try
            {
                response = await _httpClient.SendAsync(request);
                responseBody = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync("PPL API - HTTP error while calling /order/cancel.", ex);
                throw;
            }

            if (advancedLogging)
            {
                await _logger.InformationAsync($"PPL API - response from /order/cancel: Status={(int)response.StatusCode} {response.StatusCode}, " +
                    $"Body={StringHelper.Truncate(responseBody, 4000)}");
            }

            // 200 OK nebo 202 Accepted = úspěch
            if (response.StatusCode == HttpStatusCode.Accepted ||
                response.StatusCode == HttpStatusCode.OK)
            {
                // Both 200 OK and 202 Accepted count as success; other 2xx codes such as 204 are
                // treated as errors below.
                return;
            }

            // Všechny ostatní statusy jsou chyby
            var errorMessage = $"PPL API error ({(int)response.StatusCode} {response.StatusCode}): {responseBody}";
            // The message carries both the numeric code and the enum name, for example "404
            // NotFound", followed by the raw body.
            await _logger.ErrorAsync(errorMessage);
            throw new Exception(errorMessage);
        }
    }
}
