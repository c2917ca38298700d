// The grids of the price-list admin screens: rows come from the PriceList controller's JSON list
// actions, row buttons post to its update and delete actions with the page's antiforgery token.
var priceListAdmin = (function () {
    function token() {
        return document.querySelector('input[name="__RequestVerificationToken"]').value;
    }
    // Reads a reply field whether the host writes JSON names as declared or in camel case.
    function field(reply, name) {
        return reply[name] !== undefined ? reply[name] : reply[name.charAt(0).toLowerCase() + name.slice(1)];
    }
    function text(value) {
        var element = document.createElement('span');
        element.textContent = value == null ? '' : value;
        return element.innerHTML;
    }
    function post(action, values) {
        var data = new FormData();
        Object.keys(values).forEach(function (key) { data.append(key, values[key]); });
        data.append('__RequestVerificationToken', token());
        return fetch('/Admin/PriceList/' + action, { method: 'POST', body: data }).then(function (r) { return r.json(); });
    }
    // Fills the grid's body from the list action; row(item) gives the cells of one row.
    function grid(table, action, values, row) {
        values.Page = 1;
        values.PageSize = 1000;
        return post(action, values).then(function (reply) {
            table.querySelector('tbody').innerHTML = field(reply, 'Data').map(function (item) {
                return '<tr data-id="' + field(item, 'Id') + '">' + row(item) + '</tr>';
            }).join('');
        });
    }
    // A row button posts its row's id (and the row's input, as the named value) and reloads.
    function rowAction(table, selector, action, valueName, reload) {
        table.addEventListener('click', function (e) {
            if (!e.target.matches(selector))
                return;
            var tr = e.target.closest('tr');
            var values = { id: tr.getAttribute('data-id') };
            if (valueName)
                values[valueName] = tr.querySelector('input').value;
            post(action, values).then(reload);
        });
    }
    function popup(url) {
        window.open(url, 'pricelistpopup', 'width=800,height=600,scrollbars=yes');
    }
    return { field: field, text: text, post: post, grid: grid, rowAction: rowAction, popup: popup };
})();
