const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

test('repository overview counts the items of each card, Services lists them and a service opens, an article renders', () => {
    const overview = open('repository', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Integrations\?/).respond(collection([{ IntegrationId: 1 }, { IntegrationId: 2 }, { IntegrationId: 3 }]));
        $httpBackend.whenGET(/^\/api\/EndPoints\?/).respond(collection([{ EndPointId: 4 }]));
    });
    overview.flush();
    assert.equal(overview.text('[ng-init="loadIntegrations()"] .badge[title]'), '3');
    assert.equal(overview.text('[ng-init="loadEndPoints()"] .badge[title]'), '1');

    let asked;
    const list = open('services', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Services\?/).respond((method, url) => {
            asked = new URL(url, 'http://localhost');
            return [200, collection([{ ServiceId: 1, Name: 'Order intake', Description: 'Takes orders', System: { SystemId: 2, Name: 'ERP' }, IsDeleted: false }], 1)];
        });
    });
    list.flush();
    const rows = list.$('tr[ng-repeat^="service in $data"]');
    assert.equal(rows.length, 1);
    assert.match(rows.text().replace(/\s+/g, ' '), /Order intake.*Takes orders.*ERP/);
    list.act($ => $('input[ng-model="filters.filter"]').val('Order').trigger('input'));
    assert.equal(asked.searchParams.get('filter'), 'Order');
    assert.equal(rows.find('a:contains(View)').attr('href'), '/Repository/Service/1');
    assert.match(rendered('service'), /<h2>Order intake<\/h2>\s*<p>Takes orders<\/p>/);

    // An article's page renders its Markdown.
    assert.match(rendered('article'), /<h2>Order flow<\/h2>\s*<h1 id="orders">Orders<\/h1>\s*<p>Orders <strong>arrive<\/strong> by queue.<\/p>/);
});

test('a Services row\'s tag filters the list by it until the filter is cleared', () => {
    const asked = [];
    const page = open('services', $httpBackend => $httpBackend.whenGET(/^\/api\/Services\?/).respond((method, url) => {
        asked.push(new URL(url, 'http://localhost').searchParams.get('tagIds'));
        return [200, collection([{ ServiceId: 1, Name: 'Order intake', Tags: [{ TagId: 5, Name: 'sales' }] }])];
    }));
    page.flush();
    page.act($ => $('tr[ng-repeat^="service in $data"] button:contains(sales)').trigger('click'));
    assert.match(page.text('.tag-filter'), /1 tag\(s\)/);
    page.act($ => $('.tag-filter button:contains(Clear)').trigger('click'));
    assert.deepEqual(asked, [null, '5', null]);
});
