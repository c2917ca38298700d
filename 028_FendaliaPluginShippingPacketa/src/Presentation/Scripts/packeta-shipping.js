// Checkout, shipping method step: choosing a Packeta pickup-point option opens the Packeta widget and
// saves the chosen point (PacketaCheckout/SavePickupPoint); choosing a Packeta home-delivery option
// saves the shipping address instead (PacketaCheckout/SaveShippingAddressAsPickupPoint). The options
// are the radios named "shippingoption" whose value is "{name}___{shipping plugin system name}".
// Reads window.packetaApiKey, window.packetaCheckoutWidgetMode (0 text, 1 text with icon) and
// window.packetaIconUrl, written into the page beside this script.
(function () {
    var systemName = 'Fendalia.Plugin.Shipping.Packeta';
    var pickupNames = null;
    var chosen = {};

    function packetaName(radio) {
        var parts = radio.value.split('___');
        return parts.length === 2 && parts[1] === systemName ? parts[0].trim().toLowerCase() : null;
    }

    function isPickup(radio) {
        var name = packetaName(radio);
        return name !== null && pickupNames !== null && pickupNames.indexOf(name) >= 0;
    }

    function isHomeDelivery(radio) {
        return packetaName(radio) !== null && pickupNames !== null && !isPickup(radio);
    }

    function showChoice(radio, text) {
        var label = document.querySelector('label[for="' + radio.id + '"]') || radio.parentNode;
        var box = label.querySelector('.packeta-point');
        if (!box) {
            box = document.createElement('span');
            box.className = 'packeta-point';
            box.addEventListener('click', function (e) { e.preventDefault(); pick(radio); });
            label.appendChild(box);
        }
        box.textContent = ' ' + text;
        if (window.packetaCheckoutWidgetMode === 1 && window.packetaIconUrl) {
            var icon = document.createElement('img');
            icon.src = window.packetaIconUrl;
            icon.alt = '';
            icon.className = 'packeta-icon';
            box.insertBefore(icon, box.firstChild);
        }
    }

    function pick(radio, then) {
        if (!window.Packeta || !window.Packeta.Widget)
            return;
        window.Packeta.Widget.pick(window.packetaApiKey, function (point) {
            if (!point)
                return;
            var data = new URLSearchParams();
            data.append('Id', point.id);
            data.append('Name', point.name || '');
            data.append('Street', point.street || '');
            data.append('City', point.city || '');
            data.append('Zip', point.zip || '');
            data.append('Country', (point.country || '').toUpperCase());
            data.append('CarrierId', point.carrierId || 0);
            data.append('CarrierPickupPointId', point.carrierPickupPointId || '');
            data.append('FormattedAddress', [point.name, point.street, point.city].filter(Boolean).join(', '));
            data.append('IsPickupPoint', 'true');
            fetch('/PacketaCheckout/SavePickupPoint', { method: 'POST', body: data })
                .then(function (response) {
                    if (!response.ok)
                        return;
                    chosen[radio.value] = true;
                    showChoice(radio, [point.name, point.city].filter(Boolean).join(', '));
                    if (then)
                        then();
                });
        }, { language: document.documentElement.lang || 'cs' });
    }

    function saveHomeDelivery() {
        return fetch('/PacketaCheckout/SaveShippingAddressAsPickupPoint');
    }

    document.addEventListener('DOMContentLoaded', function () {
        var radios = Array.prototype.slice.call(document.querySelectorAll('input[type="radio"][name="shippingoption"]'))
            .filter(function (radio) { return packetaName(radio) !== null; });
        if (radios.length === 0)
            return;

        fetch('/PacketaCheckout/GetPacketaOptionTypes')
            .then(function (response) { return response.json(); })
            .then(function (types) {
                pickupNames = Object.keys(types).map(function (name) { return name.trim().toLowerCase(); });
                radios.forEach(function (radio) {
                    if (radio.checked && isHomeDelivery(radio))
                        saveHomeDelivery();
                });
            });

        radios.forEach(function (radio) {
            radio.addEventListener('change', function () {
                if (isPickup(radio))
                    pick(radio);
                else if (isHomeDelivery(radio))
                    saveHomeDelivery();
            });
            var form = radio.form;
            if (form && !form.packetaBound) {
                form.packetaBound = true;
                form.addEventListener('submit', function (e) {
                    var checked = form.querySelector('input[type="radio"][name="shippingoption"]:checked');
                    if (checked && isPickup(checked) && !chosen[checked.value]) {
                        e.preventDefault();
                        pick(checked, function () { form.requestSubmit(e.submitter || undefined); });
                    }
                });
            }
        });
    });
})();
