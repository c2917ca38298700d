// Storefront marker: on product lists it marks the products that the signed-in customer has
// already bought, and highlights the searched words in the product names when the settings ask.
(function () {
    var settings = window.ElasticFulltextSearchSettings;
    if (!settings || !settings.searchActive)
        return;

    var links = Array.prototype.slice.call(document.querySelectorAll('.product-item .product-title a'));
    if (!links.length)
        return;

    var terms = (new URLSearchParams(window.location.search).get('q') || '').split(/\s+/).filter(function (t) { return t; });
    if (settings.highlightSearchTerm && terms.length) {
        var pattern = new RegExp('(' + terms.map(function (t) { return t.replace(/[.*+?^${}()|[\]\\]/g, '\\$&'); }).join('|') + ')', 'i');
        links.forEach(function (link) {
            var parts = link.textContent.split(pattern);
            link.textContent = '';
            parts.forEach(function (part, i) {
                if (!part)
                    return;
                // split with one capturing group puts the matches at the odd positions
                if (i % 2 === 1) {
                    var mark = document.createElement('mark');
                    mark.className = 'elastic-highlight';
                    mark.textContent = part;
                    link.appendChild(mark);
                } else {
                    link.appendChild(document.createTextNode(part));
                }
            });
        });
    }

    var names = links.map(function (link) { return link.textContent.trim(); });
    fetch('/ElasticMarker/CheckPurchasedProducts', {
        method: 'POST',
        headers: { 'Content-Type': 'application/json' },
        body: JSON.stringify(names)
    })
        .then(function (response) { return response.ok ? response.json() : []; })
        .then(function (results) {
            results.forEach(function (result) {
                if (!result.purchased)
                    return;
                links.forEach(function (link) {
                    if (link.textContent.trim().toLowerCase() !== String(result.name).toLowerCase())
                        return;
                    var badge = document.createElement('span');
                    badge.className = 'elastic-purchased';
                    badge.textContent = '\u2714 ' + result.count + '\u00d7';
                    link.parentNode.appendChild(badge);
                });
            });
        });
})();
