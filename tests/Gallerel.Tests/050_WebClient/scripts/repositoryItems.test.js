const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

// A repository list screen shows the items it was given, its row's View link opens the item's page (rendered by the
// web client from the Web API's item); the item's edit page PUTs the changed fields to its route and, with the Name
// emptied, shows the Name's message and sends nothing. The BizTalk parts' look-ups find nothing.
const noBizTalk = $httpBackend => {
    $httpBackend.whenGET(/^\/api\/Articles\/Links(\/Counts)?\?/).respond(collection([]));
    $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/articles\/systems\/with-application\?/).respond([]);
};
function listAndEdit(list, route, key, item, views = 1) {
    const id = item[key.charAt(0).toUpperCase() + key.slice(1) + 'Id'];
    const page = open(list, $httpBackend => {
        noBizTalk($httpBackend);
        $httpBackend.whenGET(new RegExp('^/api/' + route + '\\?')).respond(collection([item]));
        $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([])); // the Contracts list's component type categories
    });
    page.flush();
    const rows = page.$(`tr[ng-repeat^="${key} in $data"]`);
    assert.equal(rows.length, 1);
    assert.match(rows.text(), new RegExp(item.Name));
    const view = rows.find(`a[href="/Repository/${route.replace(/s$/, '')}/${id}"]`);
    assert.equal(view.length, views);
    assert.match(rendered(key), new RegExp('>' + item.Name + '<'));

    const puts = [];
    const edit = open(key + 'Edit', $httpBackend => {
        noBizTalk($httpBackend);
        $httpBackend.whenGET(`/api/${route}/${id}`).respond(collection([item]));
        $httpBackend.whenPUT(`/api/${route}/${id}`).respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    edit.flush();
    const name = edit.$(`input[ng-model="${key}.Name"]`);
    const save = edit.$('.footer button:contains(Save)').first();
    assert.equal(name.val(), item.Name);
    edit.act($ => $(`textarea[ng-model="${key}.Description"]`).val('Changed by the test').trigger('input'));
    edit.act(() => save.trigger('click'));
    assert.deepEqual(puts, [Object.assign({}, item, { Description: 'Changed by the test' })]);

    edit.act(() => name.val('').trigger('input'));
    edit.act(() => save.trigger('click'));
    assert.ok(!edit.$('.invalid-feedback:contains(Name is required)').hasClass('ng-hide'));
    assert.equal(puts.length, 1);
}

test('Integrations list, open and save an integration', () => listAndEdit('integrations', 'Integrations', 'integration', { IntegrationId: 1, Name: 'Order flow', Description: 'Orders in' }));
test('Systems list, open and save a system', () => listAndEdit('systems', 'Systems', 'system', { SystemId: 1, Name: 'ERP', Description: 'Books orders' }, 2)); // its name and its Action menu's View
test('End Points list, open and save an end point', () => listAndEdit('endPoints', 'EndPoints', 'endPoint', { EndPointId: 1, Name: 'Orders queue', Description: 'Takes orders' }));
test('Contracts list, open and save a contract', () => listAndEdit('contracts', 'Contracts', 'contract', { ContractId: 1, Name: 'Order contract', Description: 'Orders' }));
test('Message Types list, open and save a message type', () => listAndEdit('messageTypes', 'MessageTypes', 'messageType', { MessageTypeId: 1, Name: 'Order', Description: 'An order' }, 2)); // its name and its Action menu's View
test('Domains list, open and save a domain', () => listAndEdit('domains', 'Domains', 'domain', { DomainId: 1, Name: 'Sales', Description: 'Selling' }));
test('Custom Fields list, open and save a custom field', () => listAndEdit('customFields', 'CustomFields', 'customField', { CustomFieldId: 1, Name: 'Owner', Description: 'Who owns it' }));
test('Custom Metadata list, open and save custom metadata', () => listAndEdit('customMetaDatas', 'CustomMetaDatas', 'customMetaData', { CustomMetaDataId: 1, Name: 'Cost centre', Description: 'Where it is booked' }));

test('Articles and Snippets list their document type, documentation health lists its findings, Maps lists maps; each opens its page', () => {
    const asked = [];
    for (const [name, page] of [['articles', 'Article'], ['snippets', 'Snippet']]) {
        const list = open(name, $httpBackend => {
            $httpBackend.whenGET(/^\/api\/Articles\?/).respond((method, url) => {
                asked.push(new URL(url, 'http://localhost').searchParams.get('documentType'));
                return [200, collection([{ ArticleId: 4, Title: 'Order flow', DocumentType: 0 }])];
            });
            $httpBackend.whenGET(/^\/api\/Articles\/Revisions\/Counts\?/).respond(collection([]));
        });
        list.flush();
        assert.match(list.text('tr[ng-repeat^="article in $data"]'), /Order flow/);
        assert.equal(list.$(`tr[ng-repeat^="article in $data"] a[href="/Repository/${page}/4"]`).length, 1);
    }
    assert.deepEqual([...new Set(asked)], ['0', '1']);
    assert.match(rendered('article'), /<h2>Order flow<\/h2>/);

    const health = open('documentationHealth', $httpBackend => $httpBackend.whenGET(/^\/api\/Articles\/DocumentationHealth/)
        .respond(collection([{ ArticleId: 4, Title: 'Order flow', DocumentType: 0, Detail: 'No owner named' }])));
    health.flush();
    assert.match(health.text('tr[ng-repeat="item in $data"]'), /Order flow.*No owner named/);
    assert.equal(health.$('tr[ng-repeat="item in $data"] a[href="/Repository/Article/4"]').length, 1);

    const maps = open('maps', $httpBackend => $httpBackend.whenGET(/^\/api\/Maps\?/).respond(collection([{ MapId: 1, Name: 'Order landscape' }])));
    maps.flush();
    assert.match(maps.text('tr[ng-repeat^="map in $data"]'), /Order landscape/);
    assert.ok(maps.$('tr[ng-repeat^="map in $data"] a[href="/Repository/Map/1"]').length > 0);
    assert.match(rendered('map'), /Order landscape/);
});

test('the Message Types list shows the body sizes seen, each in its unit', () => {
    const page = open('messageTypes', $httpBackend => $httpBackend.whenGET(/^\/api\/MessageTypes\?/).respond(collection([{ MessageTypeId: 1, Name: 'Order', MaxSeenSize: 1536, MaxSeenRecentSize: 512 }])));
    page.flush();
    const row = page.$('tr[ng-repeat^="messageType in $data"]').text().replace(/\s+/g, ' ');
    assert.match(row, /Order .*1\.5 kB 512 B/);
});
