/*
 * Sends a prompt to OpenAI's image generation endpoint and returns the first generated image as a
 * base64 string. Each call loads the plugin settings for the active store scope and takes the API
 * key, model and size from them. It posts a JSON request with a bearer token, throws on a
 * non-success status, and reads `data[0].b64_json` from the response.
 */
using Nop.Services.Configuration;
using Nop.Core;
using System.Text;
using System.Text.Json;

namespace Fendalia.Plugin.Widgets.AIImageGenerator.Services.Implementations
{
    public class ApiCallerService
    {
        /// <summary>
        /// Injected client that all requests go through. The endpoint is absolute, so no base
        /// address is needed.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        // OpenAI endpoint
        private const string endpoint = "https://api.openai.com/v1/images/generations";

        public ApiCallerService(HttpClient httpClient, ISettingService settingService, IStoreContext storeContext)
        {
            _httpClient = httpClient;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// Generates an image for category using OpenAI API.
        /// </summary>
        /// <param name="prompt">Prompt for image generation.</param>
        /// <returns>Base64-encoded string of the generated image.</returns>
        public async Task<string> GenerateImageForCategoryAsync(string prompt)
        {
            // Load settings for active store
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AIImageGeneratorSettings>(storeScope);
            
            string apiKey = settings.ApiKey;
            // Read model and size from settings (fallback to defaults)
            string model = settings.OpenAIModel ?? "dall-e-3";
            // Defaults apply only when a setting is null. An empty string is passed through
            // unchanged.
            string size = settings.ImageSize ?? "1024x1024";
            // With dall-e-3 the size is always forced to 1024x1024. For example, model "dall-e-3"
            // with size "1792x1024" sends "1024x1024", while "dall-e-2" with "512x512" keeps
            // "512x512".
            if (model == "dall-e-3")
            {
                size = "1024x1024";
            }
            // Create HTTP request for OpenAI
            using var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);

            // Requests exactly one image, returned inline as base64 rather than as a URL. This is
            // what allows the response to be read from `b64_json`.
            var payload = new
            {
                model = model,
                prompt = prompt,
                n = 1,
                size = size,
                response_format = "b64_json"
            };
            // The anonymous type's property names become the JSON keys as written, which match the
            // snake_case fields the API expects.
            string jsonPayload = JsonSerializer.Serialize(payload);

            request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");

            using var response = await _httpClient.SendAsync(request);
            // Any error status, such as a rejected key or prompt, surfaces as an
            // `HttpRequestException` to the caller.
            response.EnsureSuccessStatusCode();

            using var stream = await response.Content.ReadAsStreamAsync();
            using var doc = await JsonDocument.ParseAsync(stream);
            var root = doc.RootElement;

            // Extract image from data[0]
            var base64 = root
                .GetProperty("data")[0]
                .GetProperty("b64_json")
                .GetString();

            // `GetProperty` throws if `data` or `b64_json` is absent, so a successful return
            // always came from the first element of `data`.
            return base64;
        }
    }
}
