// Checkout shipping method page: when a Geis option is chosen, records the customer's shipping
// address as the Geis delivery choice before the checkout goes on. Options that are pickup-point
// types (GetGeisOptionTypes) are left to the pickup point selection.
(function () {
    var systemName = 'Fendalia.Plugin.Shipping.Geis';
    var first = document.querySelector('input[name="shippingoption"]');
    if (!first || !first.form) return;
    var form = first.form;
    var pickupTypes = {};

    fetch('/GeisCheckout/GetGeisOptionTypes', { credentials: 'same-origin' })
        .then(function (response) { return response.ok ? response.json() : {}; })
        .then(function (types) {
            Object.keys(types || {}).forEach(function (name) { pickupTypes[name.toLowerCase()] = true; });
        });

    // The option's value is "{name}___{shipping plugin system name}".
    var chosenGeisOption = function () {
        var input = form.querySelector('input[name="shippingoption"]:checked');
        if (!input) return null;
        var parts = input.value.split('___');
        return parts[1] === systemName ? parts[0] : null;
    };

    form.addEventListener('submit', function (e) {
        var option = chosenGeisOption();
        if (form.dataset.geisRecorded || option === null || pickupTypes[option.trim().toLowerCase()]) return;
        e.preventDefault();
        fetch('/GeisCheckout/SaveShippingAddressAsPickupPoint', { credentials: 'same-origin' })
            .finally(function () {
                form.dataset.geisRecorded = '1';
                form.requestSubmit(e.submitter);
            });
    });
})();
