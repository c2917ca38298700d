// Admin add-shipment page: shows the DPD parcel data of the order (DPDShipment/_ShipmentConfigurationDPD)
// inside the shipment form and saves it (DPDShipment/SaveDpdShipmentData) before the shipment is
// created, since creating the shipment sends the parcel to DPD.
(function () {
    var match = /\/addshipment\/(\d+)/i.exec(window.location.pathname);
    var form = document.querySelector('form[method=post], form[method=POST]');
    if (!form) return;
    var orderIdInput = form.querySelector('[name=OrderId]');
    var orderId = orderIdInput ? orderIdInput.value : (match && match[1]);
    if (!orderId) return;

    fetch('/Admin/DPDShipment/_ShipmentConfigurationDPD?orderId=' + encodeURIComponent(orderId), { credentials: 'same-origin' })
        .then(function (response) { return response.ok ? response.text() : ''; })
        .then(function (html) {
            if (!html || !html.trim()) return; // not a DPD order
            var box = document.createElement('div');
            box.className = 'dpd-shipment';
            box.innerHTML = html;
            form.insertBefore(box, form.firstChild);
            if (box.querySelector('[name=DPDWeight]'))
                form.addEventListener('submit', saveThenSubmit);
        });

    function saveThenSubmit(e) {
        if (form.dataset.dpdSaved) return;
        e.preventDefault();
        var data = new FormData(form);
        data.set('OrderId', orderId);
        fetch('/Admin/DPDShipment/SaveDpdShipmentData', { method: 'POST', body: data, credentials: 'same-origin' })
            .then(function (response) {
                if (!response.ok)
                    return response.text().then(function (text) { alert('DPD: ' + text); });
                form.dataset.dpdSaved = '1';
                form.requestSubmit(e.submitter || undefined);
            });
    }
})();
