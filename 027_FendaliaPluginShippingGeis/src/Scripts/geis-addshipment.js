// Admin add-shipment page: loads the order's Geis shipment data into the form and saves it to the
// plugin before the shipment is added, so the export to Geis carries the edited values.
(function () {
    var form = document.querySelector('form[method="post"]');
    if (!form) return;
    var orderInput = form.querySelector('[name="OrderId"]');
    var orderId = orderInput ? orderInput.value : location.pathname.split('/').filter(Boolean).pop();
    var base = '/Admin/GeisShipment/';

    fetch(base + '_ShipmentConfigurationGeis?orderId=' + encodeURIComponent(orderId), { credentials: 'same-origin' })
        .then(function (response) { return response.ok ? response.text() : ''; })
        .then(function (html) {
            if (!html.trim()) return;
            var panel = document.createElement('div');
            panel.innerHTML = html;
            form.appendChild(panel);

            var save = function () {
                var data = new FormData(form);
                if (!data.has('OrderId')) data.append('OrderId', orderId);
                return fetch(base + 'SaveGeisShipmentData', { method: 'POST', body: data, credentials: 'same-origin' });
            };
            panel.querySelector('.geis-save').addEventListener('click', save);
            form.addEventListener('submit', function (e) {
                if (form.dataset.geisSaved) return;
                e.preventDefault();
                save().finally(function () {
                    form.dataset.geisSaved = '1';
                    form.requestSubmit(e.submitter);
                });
            });
        });
})();
