/*
 * Sends a product prompt to an AI provider and returns the text for the description. The OpenAI
 * path reads the API key from the settings of the active store scope, posts a chat request with a
 * localized system message plus the prompt, and strips Markdown code fences from the reply. The
 * Azure path returns a localized message wrapped in HTML. Failures reported through the HTTP
 * status come back as ordinary strings rather than exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Fendalia.Plugin.Widgets.AIDescriptionGenerator.Infrastructure.Settings;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Localization;


namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Services.Implementations
{
    public class ApiCallerService
    {
        private readonly HttpClient _httpClient;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly ILocalizationService _localizationService;

        public ApiCallerService(HttpClient httpClient, ISettingService settingService, IStoreContext storeContext,
            ILocalizationService localizationService)
        {
            _httpClient = httpClient;
            _settingService = settingService;
            _storeContext = storeContext;
            _localizationService = localizationService;
        }

        public async Task<string> GenerateDescriptionUsingOpenAIAsync(int productId, string prompt)
        {
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AIDescriptionGeneratorSettings>(storeScope);
            var apiKey = settings.ApiKey;

            // A new request message is built on each call, so the bearer header is set on that
            // message and not on the client.
            var request = new HttpRequestMessage(HttpMethod.Post, "https://api.openai.com/v1/chat/completions");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);

            var systemMessage = await _localizationService.GetResourceAsync("Plugins.Widgets.AIDescriptionGenerator.Prompt.SystemMessage");

            // System.Text.Json serializes this anonymous type with its property names as written,
            // producing the model, messages and temperature fields of the chat completions
            // request.
            var body = new
            {
                model = "gpt-4o",
                messages = new[]
                {
                    new { role = "system", content = systemMessage },
                    new { role = "user", content = prompt }
                },
                temperature = 0.7
            };


            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var errorText = await _localizationService.GetResourceAsync("Plugins.Widgets.AIDescriptionGenerator.Error.OpenAI");
                // A non-success status returns the localized error text followed by the status
                // name, for example "... Unauthorized", which callers receive in the same way as a
                // description.
                return $"{errorText} {response.StatusCode}";
            }

            await using var stream = await response.Content.ReadAsStreamAsync();
            using var jsonDocument = await JsonDocument.ParseAsync(stream);

            // Takes the first choice's message content. GetProperty throws KeyNotFoundException if
            // the reply lacks any of these properties, and the indexer throws if choices is empty.
            var content = jsonDocument.RootElement
                .GetProperty("choices")[0]
                .GetProperty("message")
                .GetProperty("content")
                .GetString();

            // Čištění odpovědi od značkování ```html ... ```
            return CleanMarkdownBlock(content);
        }

        public async Task<string> GenerateDescriptionUsingAzureAsync(int productId, string prompt)
        {
            var notImplementedText = await _localizationService.GetResourceAsync("Plugins.Widgets.AIDescriptionGenerator.NotImplemented.Azure");
            return $"<p><strong>{notImplementedText}</strong></p>";
        }

        /// <summary>
        /// Removes one leading fence and one trailing fence. The ```html prefix is checked before
        /// ``` because ``` is a prefix of it. For example, "```html\n&lt;p&gt;Hi&lt;/p&gt;\n```"
        /// becomes "&lt;p&gt;Hi&lt;/p&gt;". Null or whitespace input gives an empty string.
        /// </summary>
        private string CleanMarkdownBlock(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            var trimmed = input.Trim();

            if (trimmed.StartsWith("```html"))
            {
                trimmed = trimmed.Substring(7).TrimStart();
            }
            else if (trimmed.StartsWith("```"))
            {
                trimmed = trimmed.Substring(3).TrimStart();
            }

            if (trimmed.EndsWith("```"))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 3).TrimEnd();
            }

            return trimmed;
        }
    }
}
