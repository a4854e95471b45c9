const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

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

test('New Type (its icon from the icon picker), sort and a row\'s Delete change the list; a type\'s page edits and deletes it for good', () => {
    const sent = [];
    const record = status => (method, url, body) => { sent.push([method, url.replace(/\?.*/, ''), body && JSON.parse(body)]); return [status, collection([{ DeletedIds: [1], Refusals: [] }])]; };
    const answer = $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4ComponentTypes\?/).respond((m, url) => { sent.push([m, url]); return [200, collection([{ TypeId: 1, Name: 'Message queue', Category: 'Messaging', IsDeleted: true }])]; });
        $httpBackend.whenGET('/Admin/ComponentTypeEditForm').respond(rendered('componentTypeEditForm'));
        $httpBackend.whenGET('/api/icons/custom').respond(collection([{ IconAssetId: 5, Name: 'Kafka', Category: 'Messaging' }]));
        $httpBackend.whenGET('/api/C4ComponentTypes/1').respond(collection([{ TypeId: 1, Name: 'Message queue', IsDeleted: true }]));
        $httpBackend.whenGET('/api/C4ComponentTypes/1/Usage').respond(collection([]));
        ['POST', 'PUT', 'DELETE'].forEach(m => $httpBackend.when(m, /^\/api\/C4ComponentTypes/).respond(record(200)));
    };
    const list = open('componentTypesAllRights', answer);
    list.flush();
    list.act($ => $('button:contains(New Type)').trigger('click'));
    const create = list.$('.component-type-edit-overlay button:contains(Create)');
    assert.ok(create.prop('disabled')); // no Name yet
    list.act($ => { $('#typeName').val('Kafka topic').trigger('input'); $('#chooseIconButton').trigger('click'); });
    list.act($ => $('#IconPickerComponentType button:contains(Messaging)').trigger('click'));
    list.act($ => { $('#IconPickerComponentType .icon-picker-item:contains(Kafka)').trigger('click'); $('#IconPickerComponentType button:contains(Use)').trigger('click'); });
    list.act(() => create.trigger('click'));
    list.act($ => $('th:contains(Sort Order)').trigger('click'));
    list.act($ => { $('a:contains(Delete)').first().trigger('click'); $('#ConfirmModalDelete button:contains(Yes)').trigger('click'); });
    assert.deepEqual(sent.filter(c => c[0] !== 'GET'), [['POST', '/api/C4ComponentTypes', { Name: 'Kafka topic', Description: '', Category: null, SortOrder: 0, IconSource: 3, IconReference: '5' }],
        ['DELETE', '/api/C4ComponentTypes/1', undefined]]);
    assert.match(sent.filter(c => c[0] === 'GET').pop()[1], /orderBy=SortOrder\+ASC/);

    sent.length = 0;
    const type = open('componentTypeAllRights', answer);
    type.flush();
    type.act($ => $('[data-testid="componenttype-edit-btn"]').trigger('click'));
    type.act($ => { $('#typeName').val('Queue').trigger('input'); $('.component-type-edit-overlay button:contains(Save)').trigger('click'); });
    type.act($ => { $('[data-testid="componenttype-harddelete-btn"]').trigger('click'); $('#ConfirmModalHardDeleteComponentType button:contains(Yes)').trigger('click'); });
    assert.deepEqual(sent.filter(c => c[0] !== 'GET').map(c => [c[0], c[1], c[2].Name || c[2].Ids]), [['PUT', '/api/C4ComponentTypes/1', 'Queue'], ['POST', '/api/C4ComponentTypes/HardDelete/Batch', [1]]]);
});
