// Checkout shipping-method step: a DPD pickup-point option gets a button to choose the parcel shop
// (by its DPD id) that is saved by DPDCheckout/SavePickupPoint; choosing a DPD address option saves
// the shipping address (DPDCheckout/SaveShippingAddressAsPickupPoint) before the step is submitted.
// window.dpdCheckoutWidgetMode (0 text, 1 text with icon) and window.dpdIconUrl come from the page.
(function () {
    var script = document.currentScript;
    var systemName = /\/Plugins\/([^/]+)\//.exec(script.src)[1];
    var radios = Array.prototype.slice.call(document.querySelectorAll('input[name=shippingoption]'));
    if (!radios.length) return;
    var form = radios[0].form;
    var savedPointFor = null;

    function optionOf(radio) {
        var parts = radio.value.split('___');
        return { name: parts[0].trim(), systemName: parts[1] || '' };
    }

    function typeOf(types, name) {
        var key = Object.keys(types).find(function (k) { return k.toLowerCase() === name.toLowerCase(); });
        return key ? types[key] : null;
    }

    fetch('/DPDCheckout/GetDpdOptionTypes', { credentials: 'same-origin' })
        .then(function (response) { return response.json(); })
        .then(function (types) {
            radios.forEach(function (radio) {
                var option = optionOf(radio);
                if (option.systemName !== systemName) return;
                var type = typeOf(types, option.name);
                if (type && type.pickup) addPicker(radio, option, type);
            });
        });

    function addPicker(radio, option, type) {
        var box = document.createElement('span');
        box.className = 'dpd-pickup-point';
        var button = document.createElement('button');
        button.type = 'button';
        if (window.dpdCheckoutWidgetMode === 1 && window.dpdIconUrl) {
            var icon = document.createElement('img');
            icon.src = window.dpdIconUrl;
            icon.alt = 'DPD';
            button.appendChild(icon);
        }
        button.appendChild(document.createTextNode(' Vybrat výdejní místo'));
        var input = document.createElement('input');
        input.name = 'dpdPickupPointId';
        input.placeholder = 'ID výdejního místa';
        input.hidden = true;
        var ok = document.createElement('button');
        ok.type = 'button';
        ok.textContent = 'OK';
        ok.hidden = true;
        var chosen = document.createElement('span');
        chosen.className = 'dpd-pickup-point-chosen';
        button.addEventListener('click', function () { input.hidden = false; ok.hidden = false; input.focus(); });
        ok.addEventListener('click', function () {
            if (!input.value.trim()) return;
            // The server looks the parcel shop up by its id and takes name and address from there;
            // the fields the model asks for that the shopper does not give are sent as '-'.
            var id = input.value.trim();
            var data = new URLSearchParams();
            data.set('Id', id);
            data.set('CarrierPickupPointId', id);
            data.set('Name', id);
            data.set('Street', '-');
            data.set('City', '-');
            data.set('Zip', '-');
            data.set('FormattedAddress', id);
            data.set('Country', type.countryIso2 || 'CZ');
            data.set('IsPickupPoint', 'true');
            fetch('/DPDCheckout/SavePickupPoint', { method: 'POST', body: data, credentials: 'same-origin' })
                .then(function (response) {
                    if (!response.ok) { chosen.textContent = ' Výdejní místo nenalezeno.'; return; }
                    savedPointFor = radio.value;
                    radio.checked = true;
                    chosen.textContent = ' ' + id;
                    input.hidden = true;
                    ok.hidden = true;
                });
        });
        box.appendChild(button);
        box.appendChild(input);
        box.appendChild(ok);
        box.appendChild(chosen);
        var label = document.querySelector('label[for="' + radio.id + '"]');
        (label || radio).insertAdjacentElement('afterend', box);
        radio.dataset.dpdPickup = '1';
    }

    if (!form) return;
    form.addEventListener('submit', function (e) {
        var radio = radios.find(function (r) { return r.checked; });
        if (!radio || optionOf(radio).systemName !== systemName || form.dataset.dpdSaved) return;
        if (radio.dataset.dpdPickup) {
            if (savedPointFor !== radio.value) {
                e.preventDefault();
                alert('Vyberte výdejní místo DPD.');
            }
            return;
        }
        e.preventDefault();
        fetch('/DPDCheckout/SaveShippingAddressAsPickupPoint', { credentials: 'same-origin' })
            .then(function (response) {
                if (!response.ok) { alert('DPD: adresu doručení se nepodařilo uložit.'); return; }
                form.dataset.dpdSaved = '1';
                form.requestSubmit(e.submitter || undefined);
            });
    });
})();
