const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('the designer adds, edits and deletes a diagram\'s elements and relations through its routes, an element without a name is not sent', () => {
    const calls = [];
    const record = status => (method, url, data) => { calls.push([method, url, data && JSON.parse(data)]); return [status, {}]; };
    const designer = open('c4Designer', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/2').respond(collection([{ C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order containers',
            Nodes: [{ C4DiagramNodeId: 21, Alias: 'shop', DisplayName: 'Web shop', C4ElementKind: 3 }, { C4DiagramNodeId: 22, Alias: 'erp', DisplayName: 'ERP', C4ElementKind: 3 }],
            Connectors: [{ C4DiagramConnectorId: 31, SourceC4DiagramNodeId: 21, TargetC4DiagramNodeId: 22, Label: 'orders' }] }]));
        $httpBackend.whenGET('/api/C4Diagrams/2/mermaid').respond(200, 'C4Context\n  System(shop, "Web shop")');
        $httpBackend.when('POST', /^\/api\/C4Diagrams\/2\//).respond(record(201));
        $httpBackend.when('PATCH', /^\/api\/C4Diagrams\/2\//).respond(record(200));
        $httpBackend.when('PUT', /^\/api\/C4Diagrams\/2\//).respond(record(200));
        $httpBackend.when('DELETE', /^\/api\/C4Diagrams\/2\//).respond(record(204));
    });
    designer.flush();
    assert.deepEqual(designer.$('[data-testid="designer-node"] td:first-child').map((i, td) => designer.$(td).text()).get(), ['Web shop', 'ERP']);
    assert.equal(designer.text('[data-testid="designer-connector"] td:first-child'), 'Web shop');
    const type = (selector, value) => designer.act($ => $(selector).val(value).trigger('input').trigger('change'));

    designer.act($ => $('[data-testid="designer-add-node"]').trigger('click'));
    designer.submit('[data-testid="designer-node-form"]');
    assert.equal(calls.length, 0);
    type('#c4NodeName', 'Invoicing');
    designer.act(() => designer.submit('[data-testid="designer-node-form"]'));
    designer.act($ => $('[data-testid="designer-node"]:first button:contains(Edit)').trigger('click'));
    type('#c4NodeTechnology', 'Magento');
    designer.act(() => designer.submit('[data-testid="designer-node-form"]'));
    designer.act($ => $('[data-testid="designer-node"]:eq(1) button:contains(Delete)').trigger('click'));
    designer.act($ => $('[data-testid="designer-add-connector"]').trigger('click'));
    type('#c4ConnectorSource', 'number:22');
    type('#c4ConnectorTarget', 'number:21');
    type('#c4ConnectorProtocol', 'HTTPS');
    designer.act(() => designer.submit('[data-testid="designer-connector-form"]'));
    designer.act($ => $('[data-testid="designer-connector"] button:contains(Edit)').trigger('click'));
    type('#c4ConnectorLabel', 'sends orders');
    designer.act(() => designer.submit('[data-testid="designer-connector-form"]'));
    designer.act($ => $('[data-testid="designer-connector"] button:contains(Delete)').trigger('click'));

    assert.deepEqual(calls.map(c => c[0] + ' ' + c[1]), ['POST /api/C4Diagrams/2/nodes', 'PATCH /api/C4Diagrams/2/nodes/21', 'DELETE /api/C4Diagrams/2/nodes/22',
        'POST /api/C4Diagrams/2/connectors', 'PUT /api/C4Diagrams/2/connectors/31', 'DELETE /api/C4Diagrams/2/connectors/31']);
    assert.deepEqual([calls[0][2].DisplayName, calls[0][2].C4ElementKind, calls[1][2].Technology, calls[1][2].Alias], ['Invoicing', 3, 'Magento', 'shop']);
    assert.deepEqual([calls[3][2].SourceC4DiagramNodeId, calls[3][2].TargetC4DiagramNodeId, calls[3][2].Protocol, calls[4][2].Label], [22, 21, 'HTTPS', 'sends orders']);
});
