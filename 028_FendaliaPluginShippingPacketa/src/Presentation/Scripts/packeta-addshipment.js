// Admin, add shipment page (/Admin/Order/AddShipment/{orderId}): for an order shipped by Packeta,
// shows the Packeta panel (PacketaShipment/_ShipmentConfigurationPacketa) inside the shipment form,
// and on submit first saves its fields (PacketaShipment/SavePacketaShipmentData), so that the packet
// created with the shipment carries them.
(function () {
    document.addEventListener('DOMContentLoaded', function () {
        var orderField = document.querySelector('form [name="OrderId"]');
        var form = orderField ? orderField.form : document.querySelector('form[method="post"]');
        var match = /\/addshipment\/(\d+)/i.exec(location.pathname);
        var orderId = orderField ? orderField.value : (match ? match[1] : new URLSearchParams(location.search).get('orderId'));
        if (!form || !orderId)
            return;

        fetch('/Admin/PacketaShipment/_ShipmentConfigurationPacketa?orderId=' + encodeURIComponent(orderId))
            .then(function (response) { return response.ok ? response.text() : ''; })
            .then(function (html) {
                if (!html.trim())
                    return;
                var panel = document.createElement('div');
                panel.className = 'packeta-panel';
                panel.innerHTML = html;
                var submit = form.querySelector('[type="submit"]');
                form.insertBefore(panel, submit || null);

                var saved = false;
                form.addEventListener('submit', function (e) {
                    if (saved)
                        return;
                    e.preventDefault();
                    var data = new FormData(form);
                    if (!data.has('OrderId'))
                        data.append('OrderId', orderId);
                    fetch('/Admin/PacketaShipment/SavePacketaShipmentData', { method: 'POST', body: data })
                        .then(function (response) { return response.ok ? response.json() : { success: false }; })
                        .then(function (result) {
                            if (!result.success)
                                return;
                            saved = true;
                            form.requestSubmit(e.submitter || undefined);
                        });
                });
            });
    });
})();
