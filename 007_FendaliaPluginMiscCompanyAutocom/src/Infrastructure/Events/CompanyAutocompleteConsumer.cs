/*
 * Adds a company-name autocomplete script to the footer of storefront pages whose request path
 * does not contain "/admin". It does this only when the current store's settings turn the feature
 * on and hold a non-blank API URL and authorization token. On each page render event the handler
 * checks the request path, then loads per-store settings, then appends one inline script. The
 * script watches every input whose name ends in ".Company" and waits until typing pauses. It then
 * posts the query to a same-site suggest endpoint and lists the results in a floating box. Picking
 * a result fills the company name and, when a matching field exists, the company ID number.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;

namespace Fendalia.Plugin.Misc.CompanyAutocomplete.Infrastructure.Events
{
    /// <summary>
    /// The nopCommerce event publisher calls this consumer for each page render, so the early
    /// returns below keep non-storefront pages and unconfigured stores free of the script.
    /// </summary>
    public class CompanyAutocompleteConsumer : IConsumer<PageRenderingEvent>
    {

        /// <summary>
        /// Gives access to the current request; outside a request the context can be null, which
        /// the handler treats as nothing to do.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public CompanyAutocompleteConsumer(IHttpContextAccessor httpContextAccessor, ISettingService settingService,
            IStoreContext storeContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        public async Task HandleEventAsync(PageRenderingEvent eventMessage)
        {
            // Without a helper there is nowhere to append the script, so the event is ignored.
            if (eventMessage?.Helper is null)
                return;

            var request = _httpContextAccessor.HttpContext?.Request;
            // Lower-casing makes the admin check ignore case, so "/Admin/Order" becomes
            // "/admin/order" and is skipped.
            var path = request?.Path.Value?.ToLowerInvariant();
            if (string.IsNullOrEmpty(path))
                return;

            // Contains matches the text anywhere in the path, so any path with "/admin" in it is
            // skipped, not only paths that start with it.
            if (path.Contains("/admin"))
                return;

            var store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded for the current store's id, so each store turns the feature on
            // or off separately.
            var setting = await _settingService.LoadSettingAsync<CompanyAutocompleteSettings>(store.Id);
            if (!setting.AutocompleteEnabled)
                return;

            // The script below uses neither this value nor the token; both must still be non-blank
            // before anything is injected.
            if (string.IsNullOrWhiteSpace(setting.ApiUrl))
                return;
            if (string.IsNullOrWhiteSpace(setting.AuthorizationToken))
                return;

            // Doubled braces and doubled quotes in this interpolated verbatim string become single
            // ones in the output, and the string has no holes, so every page gets the same text.
            // In the script, fewer than two trimmed characters hide the box, and each keystroke
            // restarts a 350 ms timer. Result fields are written through text nodes, and a click
            // outside the box and input hides it. The ID field is the first element in document
            // order whose name ends in ".Ico", ".ICO" or ".VatNumber". If none exists, the element
            // with id address_attribute_2 is used.
            var script = $@"
<script>


document.addEventListener('DOMContentLoaded', function() {{

    const inputs = document.querySelectorAll('input[name$="".Company""]');

    if (!inputs.length) {{
        return;
    }}

    inputs.forEach(input => initCompanyAutocomplete(input));

    function initCompanyAutocomplete(input) {{


        const suggestBox = document.createElement('div');
        suggestBox.style.position = 'absolute';
        suggestBox.style.background = 'white';
        suggestBox.style.border = '1px solid #ccc';
        suggestBox.style.borderRadius = '6px';
        suggestBox.style.width = input.offsetWidth + 'px';
        suggestBox.style.maxHeight = '250px';
        suggestBox.style.overflowY = 'auto';
        suggestBox.style.zIndex = '9999';
        suggestBox.style.display = 'none';

        document.body.appendChild(suggestBox);

        function positionBox() {{
            const rect = input.getBoundingClientRect();
            suggestBox.style.left = rect.left + 'px';
            suggestBox.style.top = (rect.bottom + window.scrollY) + 'px';
        }}

        window.addEventListener('resize', positionBox);
        window.addEventListener('scroll', positionBox);
        positionBox();

        let timeout = null;

        input.addEventListener('input', () => {{

            clearTimeout(timeout);

            const query = input.value.trim();

            if (!query || query.length < 2) {{
                suggestBox.style.display = 'none';
                return;
            }}

            timeout = setTimeout(async () => {{

                try {{

                    const response = await fetch('/CompanyAutocompletePublic/Suggest', {{
                        method: 'POST',
                        headers: {{
                            'Content-Type': 'application/json'
                        }},
                        body: JSON.stringify({{ query: query, limit: 15 }})
                    }});

                    if (!response.ok)
                        throw new Error('HTTP ' + response.status);

                    const data = await response.json();

                    suggestBox.innerHTML = '';

                    if (!data || data.length === 0) {{
                        suggestBox.innerHTML = '<div style=""padding:8px;color:#888"">Žádné firmy</div>';
                    }} else {{

                        data.forEach(item => {{

                            const div = document.createElement('div');

                            const title = document.createElement('div');
                            title.style.fontWeight = '600';
                            title.appendChild(document.createTextNode(`${{item.name}}`));

                            const icoSpan = document.createElement('span');
                            icoSpan.style.fontSize = '11px';
                            icoSpan.style.color = '#888';
                            icoSpan.style.marginLeft = '6px';
                            icoSpan.textContent = 'IČO ' + (item.ico || '');
                            title.appendChild(icoSpan);

                            const addressLine = document.createElement('div');
                            addressLine.style.fontSize = '12px';
                            addressLine.style.color = '#555';
                            addressLine.textContent = `${{item.street || ''}} ${{item.houseNumber || ''}} • ${{item.zipCode || ''}} ${{item.city || ''}}`;

                            div.appendChild(title);
                            div.appendChild(addressLine);

                            div.style.padding = '8px';
                            div.style.cursor = 'pointer';

                            div.addEventListener('mouseenter', () => div.style.background = '#f0f0f0');
                            div.addEventListener('mouseleave', () => div.style.background = 'white');

                            div.addEventListener('click', () => {{

                                input.value = item.name;

                                const icoInput =
                                    document.querySelector('input[name$="".Ico""], input[name$="".ICO""], input[name$="".VatNumber""]') ||
                                    document.querySelector('#address_attribute_2');

                                if (icoInput && item.ico) {{
                                    icoInput.value = item.ico;
                                    icoInput.style.transition = 'background 0.3s';
                                    icoInput.style.background = '#c8f7c5';
                                    setTimeout(() => icoInput.style.background = 'white', 600);
                                }}

                                suggestBox.style.display = 'none';
                            }});

                            suggestBox.appendChild(div);
                        }});
                    }}

                    suggestBox.style.display = 'block';
                    positionBox();

                }} catch (err) {{


                    suggestBox.innerHTML = '<div style=""padding:8px;color:#d00"">Chyba při načítání</div>';
                    suggestBox.style.display = 'block';
                }}

            }}, 350);
        }});

        document.addEventListener('click', (e) => {{
            if (!suggestBox.contains(e.target) && e.target !== input) {{
                suggestBox.style.display = 'none';
            }}
        }});
    }}

}});
</script>";

            // Footer placement puts the script after the page markup, and its DOMContentLoaded
            // listener still waits until the inputs exist before binding to them.
            eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, script);
        }
    }
}
