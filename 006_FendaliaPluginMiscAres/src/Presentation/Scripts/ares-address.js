// Checkout and address pages: an IČO typed into the address's IČO field is looked up in the
// business register and the company and address fields of the same address form are filled in.
(function () {
    function icoInput(form) {
        var labels = form.querySelectorAll('label[for]');
        for (var i = 0; i < labels.length; i++) {
            if (labels[i].textContent.replace(':', '').trim().toUpperCase() === 'IČO')
                return document.getElementById(labels[i].getAttribute('for'));
        }
        return null;
    }

    // The address fields of a form carry ids such as BillingNewAddress_City.
    function set(form, field, value) {
        var input = form.querySelector('[id$="_' + field + '"]');
        if (input && value !== null && value !== undefined && value !== '')
            input.value = value;
    }

    document.addEventListener('DOMContentLoaded', function () {
        document.querySelectorAll('form').forEach(function (form) {
            var input = icoInput(form);
            if (!input)
                return;
            var status = document.createElement('span');
            status.className = 'ares-status';
            input.insertAdjacentElement('afterend', status);
            input.addEventListener('change', function () {
                var ico = input.value.trim();
                if (!ico)
                    return;
                status.className = 'ares-status';
                status.textContent = '…';
                fetch('/AresForm/GetByIco?ico=' + encodeURIComponent(ico))
                    .then(function (response) { return response.json(); })
                    .then(function (result) {
                        if (!result.success) {
                            status.className = 'ares-status ares-error';
                            status.textContent = result.message;
                            return;
                        }
                        var data = result.data;
                        input.value = data.ico;
                        set(form, 'Company', data.companyName);
                        set(form, 'Address1', [data.street, data.houseNumber].filter(Boolean).join(' '));
                        set(form, 'City', data.city);
                        set(form, 'ZipPostalCode', data.zip);
                        set(form, 'CountryId', data.countryId);
                        status.className = 'ares-status ares-ok';
                        status.textContent = data.companyName;
                    });
            });
        });
    });
})();
