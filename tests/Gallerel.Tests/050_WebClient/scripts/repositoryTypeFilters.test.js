const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The Contracts' and Component Types' Category filters and the Systems' C4 Type filter.
// Opens the picker of a filter (ng-model) and picks the choice named.
async function pick(page, model, choice) {
    page.act($ => $(`[ng-model="${model}"] .ui-select-toggle`).trigger('click'));
    await new Promise(done => setTimeout(done, 10));
    page.act(() => { });
    const row = page.$(`[ng-model="${model}"] .ui-select-choices-row:contains(${choice})`);
    assert.equal(row.length, 1, `${model}: ${choice}`);
    page.act(() => row.trigger('click'));
}

test('the Contracts and Component Types lists offer the component types\' categories and send the one chosen', async () => {
    for (const [name, list, param] of [['contracts', /^\/api\/Contracts\?/, 'componentTypeCategory'], ['componentTypes', /^\/api\/C4ComponentTypes\?.*orderBy=/, 'category']]) {
        const asked = [];
        const page = open(name, $httpBackend => {
            $httpBackend.whenGET(list).respond((method, url) => { asked.push(new URL(url, 'http://localhost').searchParams.get(param)); return [200, collection([])]; });
            $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([{ TypeId: 1, Category: 'Messaging' }, { TypeId: 2, Category: 'Storage' }]));
            $httpBackend.whenGET(/.*/).respond(collection([]));
        });
        page.flush();
        await pick(page, 'filters.category', 'Messaging');
        assert.deepEqual(asked, [null, 'Messaging'], name);
    }
});

test('the Systems list offers the C4 types and sends the one chosen as c4Type', async () => {
    const asked = [];
    const page = open('systems', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Systems\?/).respond((method, url) => { asked.push(new URL(url, 'http://localhost').searchParams.get('c4Type')); return [200, collection([])]; });
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    await pick(page, 'filters.c4Type', 'External System');
    assert.deepEqual(asked, [null, '2']);
});
