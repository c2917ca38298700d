/*
 * Adds an address autocomplete script to storefront address and checkout pages as each page
 * renders. The handler reads the request path from the current HTTP context and skips any path
 * containing "/admin". It then loads the plugin settings for the current store and stops if the
 * plugin is disabled or the API URL or authorization token is blank. Only when the path contains
 * "/address" or "/checkout" does it append the inline script to the footer.
 */
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.UI;

namespace Fendalia.Plugin.Misc.AddressAutocomplete.Infrastructure.Events
{
    /// <summary>
    /// Handles PageRenderingEvent, so this runs once for each page render that raises the event.
    /// </summary>
    public class AddressAutocompleteConsumer : IConsumer<PageRenderingEvent>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public AddressAutocompleteConsumer(
            IHttpContextAccessor httpContextAccessor,
            ISettingService settingService,
            IStoreContext storeContext)
        {
            _httpContextAccessor = httpContextAccessor;
            _settingService = settingService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// Runs every check in order and returns early at the first one that fails, so the script
        /// is appended only when all of them pass.
        /// </summary>
        public async Task HandleEventAsync(PageRenderingEvent eventMessage)
        {
            // Without a page helper there is nowhere to append the script.
            if (eventMessage?.Helper == null)
                return;

            // 🔍 Získání aktuální URL
            var path = _httpContextAccessor.HttpContext?.Request?.Path.Value?.ToLowerInvariant();
            // The path is lower-cased, so the later Contains checks ignore case; a missing
            // HttpContext or request gives null here and ends the handler.
            if (string.IsNullOrEmpty(path))
                return;

            // This is a substring test on the lower-cased path, so "/Admin/Order/List" becomes
            // "/admin/order/list" and is skipped.
            if (path.Contains("/admin")) // 🔒 ignoruj admin stránky
                return;

            // 🔎 načtení nastavení storu
            var store = await _storeContext.GetCurrentStoreAsync();
            // Settings are loaded for the current store's Id, so enabling the plugin or setting
            // its values on one store does not affect another.
            AddressAutocompleteSettings settings =
                await _settingService.LoadSettingAsync<AddressAutocompleteSettings>(store.Id);
            // 🔎 ověření aktivace pluginu
            if (!settings.AutocompleteEnabled)
            {
                // These checks run before the page path is tested, so on a misconfigured store the
                // warning is printed for every non-admin page that renders.
                Console.WriteLine("⚠️ AddressAutocomplete deaktivován (AutocompleteEnabled = false).");
                return;
            }


            // Ochrana proti prázdné URL nebo nastavení
            if (string.IsNullOrWhiteSpace(settings.ApiUrl))
            {
                Console.WriteLine("⚠️ AddressAutocomplete: ApiUrl není nastaveno.");
                return;
            }
            // The token is only checked for presence here; it is not written into the generated
            // script.
            if (string.IsNullOrWhiteSpace(settings.AuthorizationToken))
            {
                Console.WriteLine("⚠️ AddressAutocomplete: AuthorizationToken není nastaven – plugin nepojede.");
                return;
            }


            // "/customer/addressedit" contains "/address", so address edit pages also get the
            // script.
            if (path.Contains("/address") || path.Contains("/checkout"))
            {
                // In this interpolated verbatim string, doubled braces produce single braces and
                // doubled quotes produce single quotes in the output JavaScript. The script picks
                // the first Address1 input that exists and waits 400 ms after the last keystroke.
                // It then POSTs the trimmed query with a limit of 15 to
                // /AddressAutocompletePublic/Suggest. On a click, the address keeps only the text
                // before the first comma, so "Main St 5, 11000 City" becomes "Main St 5". Sibling
                // field ids come from removing "Address1" from the input id, so
                // "ShippingNewAddress_Address1" leads to "#ShippingNewAddress_City". The region is
                // set to the first option whose text contains the region, ignoring case.
                string inlineScript = $@"
<script>
document.addEventListener('DOMContentLoaded', function() {{
    const inputSelectors = [
        '#Address_Address1',
        '#ShippingNewAddress_Address1',
        '#BillingNewAddress_Address1'
    ];

    let input = null;
    for (const selector of inputSelectors) {{
        input = document.querySelector(selector);
        if (input) break;
    }}

    if (!input) {{
        console.warn('❌ Pole Address1 nebylo nalezeno.');
        return;
    }}

    console.log('✅ AddressAutocomplete aktivní pro', input.id);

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
        if (!query) {{
            suggestBox.style.display = 'none';
            return;
        }}

        timeout = setTimeout(async () => {{
            try {{
                const response = await fetch('/AddressAutocompletePublic/Suggest', {{
                    method: 'POST',
                    headers: {{
                        'Content-Type': 'application/json'
                    }},
                    body: JSON.stringify({{ query: query, limit: 15 }})
                }});

                if (!response.ok) throw new Error('HTTP ' + response.status);
                const data = await response.json();

                suggestBox.innerHTML = '';
                if (!data || data.length === 0) {{
                    suggestBox.innerHTML = '<div style=""padding:8px;color:#888"">Žádné návrhy</div>';
                }} else {{
                    data.forEach(item => {{
                        const div = document.createElement('div');
                        const titleDiv = document.createElement('div');
                        titleDiv.style.fontWeight = '600';
                        titleDiv.textContent = `${{item.fullAddress}}`;
                        const detailDiv = document.createElement('div');
                        detailDiv.style.fontSize = '12px';
                        detailDiv.style.color = '#555';
                        detailDiv.textContent = `${{item.region ? item.region + ' • ' : ''}}${{item.zipCode ? item.zipCode + ' ' : ''}}${{item.city || ''}}`;
                        div.appendChild(titleDiv);
                        div.appendChild(detailDiv);
                        div.style.padding = '8px';
                        div.style.cursor = 'pointer';
                        div.addEventListener('mouseenter', () => div.style.background = '#f0f0f0');
                        div.addEventListener('mouseleave', () => div.style.background = 'white');
                        div.addEventListener('click', () => {{

                            // *** OPRAVENÉ OŘEZÁNÍ ADRESY ***
                            let cleaned = item.fullAddress;
                            if (cleaned.includes(',')) {{
                                cleaned = cleaned.split(',')[0].trim();
                            }}

                            input.value = cleaned;

                            const prefix = input.id.replace('Address1', '');
                            const cityInput = document.querySelector(`#${{prefix}}City`);
                            const zipInput = document.querySelector(`#${{prefix}}ZipPostalCode`);
                            const regionSelect = document.querySelector(`#${{prefix}}StateProvinceId`);

                            if (cityInput && item.city)
                                cityInput.value = item.city;

                            if (zipInput && item.zipCode)
                                zipInput.value = item.zipCode;

                            if (regionSelect && item.region) {{
                                const option = Array.from(regionSelect.options).find(opt =>
                                    opt.text.toLowerCase().includes(item.region.toLowerCase())
                                );
                                if (option)
                                    regionSelect.value = option.value;
                            }}

                            [input, cityInput, zipInput].forEach(el => {{
                                if (!el) return;
                                el.style.transition = 'background 0.3s';
                                el.style.background = '#c8f7c5';
                                setTimeout(() => el.style.background = 'white', 600);
                            }});

                            suggestBox.style.display = 'none';
                        }});
                        suggestBox.appendChild(div);
                    }});
                }}

                suggestBox.style.display = 'block';
                positionBox();
            }} catch (err) {{
                console.error('❌ Chyba při fetchi návrhů:', err);
                suggestBox.innerHTML = '<div style=""padding:8px;color:#d00"">Chyba při načítání</div>';
                suggestBox.style.display = 'block';
            }}
        }}, 400);
    }});

    document.addEventListener('click', (e) => {{
        if (!suggestBox.contains(e.target) && e.target !== input) {{
            suggestBox.style.display = 'none';
        }}
    }});
}});
</script>";

                // The script is placed in the footer, and its DOMContentLoaded listener delays the
                // field lookup until the whole page has been parsed.
                eventMessage.Helper.AppendInlineScriptParts(ResourceLocation.Footer, inlineScript);
            }
        }
    }
}
