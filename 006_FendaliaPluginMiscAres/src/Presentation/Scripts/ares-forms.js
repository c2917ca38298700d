// Registration and customer info: an IČO typed into the customer's IČO field is looked up in the
// business register and the company fields of the same form are filled in.
(function () {
    function icoInput(form) {
        var labels = form.querySelectorAll('label[for]');
        for (var i = 0; i < labels.length; i++) {
            if (labels[i].textContent.replace(':', '').trim().toUpperCase() === 'IČO')
                return document.getElementById(labels[i].getAttribute('for'));
        }
        return null;
    }

    function set(form, id, value) {
        var field = form.querySelector('#' + id);
        if (field && value !== null && value !== undefined && value !== '')
            field.value = value;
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
                        set(form, 'VatNumber', data.dic);
                        set(form, 'StreetAddress', [data.street, data.houseNumber].filter(Boolean).join(' '));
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
