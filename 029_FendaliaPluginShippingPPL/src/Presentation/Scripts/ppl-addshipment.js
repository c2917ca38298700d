// Admin "add shipment" page of an order: for an order shipped by PPL it shows the PPL shipment
// panel (/Admin/PPLShipment/_ShipmentConfigurationPPL) inside the shipment form, and saves the
// panel's values (SavePPLShipmentData) before the form creates the shipment, because creating it
// sends the shipment to PPL with those values.
(function () {
    var form = document.querySelector('form input[name="OrderId"]')?.form;
    if (!form) return;
    var orderId = form.querySelector('input[name="OrderId"]').value;

    fetch('/Admin/PPLShipment/_ShipmentConfigurationPPL?orderId=' + encodeURIComponent(orderId), { credentials: 'same-origin' })
        .then(function (response) { return response.ok ? response.text() : ''; })
        .then(function (html) {
            // Orders of other carriers get an empty answer.
            if (!html.trim()) return;
            var container = document.createElement('div');
            container.innerHTML = html;
            var submitRow = form.querySelector('[type="submit"]');
            form.insertBefore(container, submitRow ? submitRow.closest('div, p') || submitRow : null);

            var panel = container.querySelector('#ppl-shipment-configuration');
            if (!panel) return;

            var saved = false;
            form.addEventListener('submit', function (event) {
                if (saved) return;
                event.preventDefault();
                var body = new URLSearchParams();
                body.append('OrderId', orderId);
                panel.querySelectorAll('input, textarea, select').forEach(function (field) {
                    if (field.type === 'checkbox' && !field.checked) return;
                    body.append(field.name, field.value);
                });
                var token = form.querySelector('input[name="__RequestVerificationToken"]');
                if (token) body.append('__RequestVerificationToken', token.value);
                var submitter = event.submitter;
                fetch('/Admin/PPLShipment/SavePPLShipmentData', { method: 'POST', body: body, credentials: 'same-origin' })
                    .then(function () {
                        saved = true;
                        form.requestSubmit(submitter && submitter.form === form ? submitter : undefined);
                    });
            });
        });
})();
