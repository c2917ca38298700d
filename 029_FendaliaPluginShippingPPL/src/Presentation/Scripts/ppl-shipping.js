// Checkout shipping-method step. PPL's options (radio "shippingoption", value "Name___SystemName")
// get the PPL icon when the widget mode asks for it (window.pplCheckoutWidgetMode, 1 = text with
// icon). Choosing a PPL pickup option (the names from /PPLCheckout/GetPplOptionTypes) opens PPL's
// parcel-shop map, whose script sits beside its stylesheet on the page; the point picked there is
// saved by /PPLCheckout/SavePickupPoint and kept in hidden inputs, and the step cannot go on
// without one. Choosing a PPL home-delivery option saves the shipping address in its place
// (/PPLCheckout/SaveShippingAddressAsPickupPoint) and drops the picked point. It starts once the
// page is parsed, so the inline script that sets the globals may come before or after it.
(function () {
    var start = function () {
        var iconUrl = window.pplIconUrl || '';
        // The icon lives under /Plugins/{SystemName}/, which names the plugin in the option values.
        var systemName = iconUrl.split('/')[2] || '';
        var radios = Array.prototype.slice.call(document.querySelectorAll('input[type="radio"][name="shippingoption"]'));
        var pplRadios = radios.filter(function (radio) { return radio.value.split('___')[1] === systemName; });
        if (!pplRadios.length) return;

        var optionName = function (radio) { return radio.value.split('___')[0]; };
        var label = function (radio) { return document.querySelector('label[for="' + radio.id + '"]') || radio.parentElement; };

        if (window.pplCheckoutWidgetMode === 1) {
            pplRadios.forEach(function (radio) {
                var icon = document.createElement('img');
                icon.src = iconUrl;
                icon.alt = 'PPL';
                icon.className = 'ppl-icon';
                label(radio).prepend(icon);
            });
        }

        var panel = document.createElement('div');
        panel.className = 'ppl-pickup-panel';
        panel.hidden = true;
        panel.innerHTML =
            '<input type="hidden" id="ppl-pickup-point-id" name="ppl-pickup-point-id" />' +
            '<input type="hidden" id="ppl-pickup-point-name" name="ppl-pickup-point-name" />' +
            '<div class="ppl-pickup-selected"></div>' +
            '<div id="ppl-parcelshop-map"></div>';
        var selected = panel.querySelector('.ppl-pickup-selected');
        var map = panel.querySelector('#ppl-parcelshop-map');

        var types = {};
        var typeOf = function (radio) {
            var name = optionName(radio).trim().toLowerCase();
            var key = Object.keys(types).filter(function (k) { return k.trim().toLowerCase() === name; })[0];
            return key ? types[key] : null;
        };

        var mapLoaded = false;
        var openMap = function (type) {
            map.setAttribute('data-country', (type.countryIso2 || type.CountryIso2 || 'CZ').toLowerCase());
            map.setAttribute('data-language', (document.documentElement.lang || 'cs').substring(0, 2));
            map.setAttribute('data-box', String(!!(type.allowBoxDelivery || type.AllowBoxDelivery)));
            if (mapLoaded) return;
            var css = document.querySelector('link[href$="/sources/map/main.css"]');
            if (!css) return;
            var script = document.createElement('script');
            script.src = css.href.replace(/main\.css$/, 'main.js');
            document.body.appendChild(script);
            mapLoaded = true;
        };

        var update = function () {
            var radio = radios.filter(function (r) { return r.checked; })[0];
            var isPpl = radio && pplRadios.indexOf(radio) >= 0;
            var type = isPpl ? typeOf(radio) : null;
            if (isPpl && type && (type.pickup || type.Pickup)) {
                label(radio).after(panel);
                panel.hidden = false;
                openMap(type);
            } else {
                panel.hidden = true;
                if (isPpl) {
                    // The address replaces the saved point, so the point has to be picked again.
                    panel.querySelector('#ppl-pickup-point-id').value = '';
                    selected.textContent = '';
                    fetch('/PPLCheckout/SaveShippingAddressAsPickupPoint', { credentials: 'same-origin' });
                }
            }
        };

        // The map announces the chosen point with this event.
        document.addEventListener('ppl-parcelshop-map', function (event) {
            var point = event.detail || {};
            var body = new URLSearchParams({
                Id: point.code || '',
                Name: point.name || '',
                Street: point.street || '',
                City: point.city || '',
                Zip: point.zipCode || '',
                Country: (point.country || '').toUpperCase(),
                FormattedAddress: [point.name, point.street, point.zipCode, point.city].filter(Boolean).join(', '),
                IsPickupPoint: 'true'
            });
            fetch('/PPLCheckout/SavePickupPoint', { method: 'POST', body: body, credentials: 'same-origin' })
                .then(function (response) {
                    if (!response.ok) return;
                    panel.querySelector('#ppl-pickup-point-id').value = point.code || '';
                    panel.querySelector('#ppl-pickup-point-name').value = point.name || '';
                    selected.textContent = body.get('FormattedAddress');
                });
        });

        var form = pplRadios[0].form;
        if (form) {
            form.addEventListener('submit', function (event) {
                if (!panel.hidden && !panel.querySelector('#ppl-pickup-point-id').value) {
                    event.preventDefault();
                    selected.textContent = 'Vyberte výdejní místo PPL.';
                    panel.scrollIntoView();
                }
            });
        }

        radios.forEach(function (radio) { radio.addEventListener('change', update); });
        fetch('/PPLCheckout/GetPplOptionTypes', { credentials: 'same-origin' })
            .then(function (response) { return response.ok ? response.json() : {}; })
            .then(function (data) { types = data || {}; update(); });
    };

    if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', start);
    else start();
})();
