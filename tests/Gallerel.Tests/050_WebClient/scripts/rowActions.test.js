const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// A row's menu item by its exact label (Delete is not Hard Delete).
const item = (page, row, label) => page.$(row).find('a.dropdown-item').filter((i, a) => page.$(a).text().trim() === label);

test('a repository list\'s row is deleted or restored once its confirm modal, which names it, is answered', () => {
    const calls = [];
    // The repository lists as a user with every right sees them (ClientScriptTests), and the monitor agents.
    const lists = ['Integrations', 'EndPoints', 'Services', 'Maps', 'Contracts', 'Systems', 'Domains', 'MessageTypes', 'CustomMetaDatas']
        .map(route => ['allRights' + route, route, route[0].toLowerCase() + route.slice(1, -1)]).concat([['monitorAgents', 'MonitorAgents', 'monitorAgent']]);
    for (const [name, route, row] of lists) {
        const Name = row[0].toUpperCase() + row.slice(1);
        calls.length = 0;
        const page = open(name, $httpBackend => {
            $httpBackend.whenGET(new RegExp(`^/api/${route}\\?`)).respond(collection([{ [Name + 'Id']: 4, Name: 'Orders', IsDeleted: false }, { [Name + 'Id']: 5, Name: 'Invoices', IsDeleted: true }]));
            $httpBackend.whenGET(/^\/api\/MonitorAgents\/IsAlive\//).respond(collection([]));
            $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([])); // the Contracts list's component type categories
            $httpBackend.whenGET(/^\/api\/Articles\/Links\/Counts\?/).respond(collection([])); // the BizTalk parts' look-ups
            $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/articles\/systems\/with-application\?/).respond([]);
            const record = (method, url) => { calls.push(method + ' ' + url); return [200, collection([])]; };
            $httpBackend.whenDELETE(new RegExp(`^/api/${route}/`)).respond(record);
            $httpBackend.whenPUT(new RegExp(`^/api/${route}/`)).respond(record);
        });
        page.flush();
        // The rows as listed now (a reload after an answer may draw them anew).
        const rows = () => page.$(`tr[ng-repeat^="${row} in $data"]`).get();
        page.act(() => item(page, rows()[0], 'Delete').trigger('click'));
        assert.match(page.text('#ConfirmModalDelete .modal-body'), /delete.*Orders/i, name);
        page.act($ => $('#ConfirmModalDelete button:contains(Yes)').trigger('click'));
        page.act(() => item(page, rows()[1], 'Restore').trigger('click'));
        assert.match(page.text('#ConfirmModalRestore .modal-body'), /restore.*Invoices/i, name);
        page.act($ => $('#ConfirmModalRestore button:contains(Yes)').trigger('click'));
        assert.deepEqual(calls, [`DELETE /api/${route}/4`, `PUT /api/${route}/5/Restore`], name);
    }
});
