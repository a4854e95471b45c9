const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('component types are listed, and a type\'s page shows the diagram elements that use it', () => {
    const list = open('componentTypes', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4ComponentTypes\?/).respond(collection([
            { TypeId: 1, Name: 'Message queue', Category: 'Messaging', SortOrder: 1, IsBuiltIn: true },
            { TypeId: 2, Name: 'Web API', Description: 'An HTTP API', SortOrder: 2 }]));
    });
    list.flush();
    const rows = list.$('tr[ng-repeat^="type in $data"]');
    assert.deepEqual(rows.map((i, r) => list.$(r).find('[data-testid="componenttype-view-link"]').text()).get(), ['Message queue', 'Web API']);
    assert.equal(rows.eq(0).find('[data-testid="componenttype-category-cell"]').text().trim(), 'Messaging');
    assert.match(rows.eq(1).text(), /An HTTP API/);

    const type = open('componentType', $httpBackend => {
        $httpBackend.whenGET('/api/C4ComponentTypes/1').respond(collection([{ TypeId: 1, Name: 'Message queue', Category: 'Messaging' }]));
        $httpBackend.whenGET('/api/C4ComponentTypes/1/Usage').respond(collection([
            { C4DiagramId: 5, DiagramName: 'Order containers', DiagramState: 2, C4DiagramSetId: 3, DiagramSetName: 'Order platform', ElementId: 8, ElementKind: 'Node', ElementName: 'Orders queue', Source: 'Overridden' }]));
    });
    type.flush();
    assert.equal(type.text('[data-testid="componenttype-detail-name"] > span:eq(1)'), 'Message queue');
    const usage = type.$('[data-testid="componenttype-usage-row"]');
    assert.equal(usage.length, 1);
    assert.match(usage.text().replace(/\s+/g, ' '), /Order containers Draft Order platform Orders queue Node.*Overridden/);
    assert.equal(usage.find('a').first().attr('href'), '/Repository/C4DiagramDetail?setId=3&id=5');
});
