/*
 * Server-side relay for address suggestions. The storefront posts JSON, and the current store's
 * settings supply the upstream URL and bearer token. The body goes unchanged to the address
 * suggest endpoint, and the upstream status code, content type and body are passed back as they
 * came.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Web.Framework.Controllers;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Presentation.Controllers.Public
{
    public class AddressAutocompletePublicController : BasePluginController
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public AddressAutocompletePublicController(IHttpClientFactory httpClientFactory, ISettingService settingService, IStoreContext storeContext)
        {
            _httpClientFactory = httpClientFactory;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// The storefront script posts its JSON body here; it goes on to the suggest API with the
        /// token from the settings, which so never reaches the page.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Suggest()
        {
            var store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded for the current store's id, so each store can point at its own
            // API and token.
            var settings = await _settingService.LoadSettingAsync<AddressAutocompleteSettings>(store.Id);
            // If the feature is off, or the URL or token is blank or whitespace, the endpoint
            // answers 404 and sends no upstream request.
            if (!settings.AutocompleteEnabled || string.IsNullOrWhiteSpace(settings.ApiUrl) || string.IsNullOrWhiteSpace(settings.AuthorizationToken))
                return NotFound();

            using var reader = new StreamReader(Request.Body);
            // ApiUrl is joined as written; a setting ending in "/" yields
            // "…//api/address/suggest".
            var request = new HttpRequestMessage(HttpMethod.Post, $"{settings.ApiUrl}/api/address/suggest")
            {
                Content = new StringContent(await reader.ReadToEndAsync(), System.Text.Encoding.UTF8, "application/json")
            };
            request.Headers.Add("Authorization", $"Bearer {settings.AuthorizationToken}");
            // An upstream error status such as 500 does not throw. It is relayed below as the
            // response status.
            using var response = await _httpClientFactory.CreateClient().SendAsync(request);
            return new ContentResult
            {
                Content = await response.Content.ReadAsStringAsync(),
                ContentType = response.Content.Headers.ContentType?.ToString(),
                StatusCode = (int)response.StatusCode
            };
        }
    }
}
