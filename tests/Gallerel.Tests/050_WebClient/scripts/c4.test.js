const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

const diagram = {
    C4DiagramId: 1, C4DiagramSetId: 0, Name: 'Order context', DiagramState: 1,
    Nodes: [{ C4DiagramNodeId: 11, Alias: 'shop', DisplayName: 'Web shop', X: 100, Y: 80 }, { C4DiagramNodeId: 12, Alias: 'erp', EntityName: 'ERP' }],
    Connectors: [{ C4DiagramConnectorId: 21, SourceC4DiagramNodeId: 11, TargetC4DiagramNodeId: 12, Label: 'sends orders to' }]
};
const answerDiagram = $httpBackend => {
    $httpBackend.whenGET('/api/C4Diagrams/1').respond(collection([diagram]));
    $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond(200, 'C4Context\n  System(shop, "Web shop")');
    $httpBackend.whenGET('/api/C4Diagrams/CustomMetaDatas').respond(collection([])); // the custom metadata editor of the edit properties
};

test('the diagram sets are listed, and a set lists its diagrams', () => {
    const sets = open('c4DiagramSets', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\/|^\/api\/Roles\?/).respond((method, url) => [200, url[0] === '/' ? collection([]) : '']); // the set modal's role modal
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?/).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform', ActiveDiagramCount: 1, DraftDiagramCount: 1 }]));
    });
    sets.flush();
    const setRows = sets.$('tr[ng-repeat^="set in $data"]');
    assert.equal(setRows.length, 1);
    assert.equal(setRows.find('a').text(), 'Order platform');
    assert.equal(setRows.find('a').attr('href'), '/Repository/C4DiagramSetDetail/1');

    let asked;
    const set = open('c4DiagramSet', $httpBackend => {
        // The set's role modal names ng-table header templates that no view holds.
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([])); // the role modal of the set's Edit
        $httpBackend.whenGET('/api/C4DiagramSets/1').respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?/).respond((method, url) => {
            asked = new URL(url, 'http://localhost');
            return [200, collection([{ C4DiagramId: 1, C4DiagramSetId: 1, Name: 'Order context', DiagramType: 1, DiagramState: 1 }, { C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order containers', DiagramType: 2, DiagramState: 2 }])];
        });
    });
    set.flush();
    assert.equal(asked.searchParams.get('c4DiagramSetId'), '1');
    assert.equal(set.text('[data-testid="breadcrumb-set-name"]'), 'Order platform');
    const rows = set.$('tr[ng-repeat^="diagram in $data"]');
    assert.deepEqual(rows.map((i, r) => set.$(r).find('[data-testid="diagram-name-link"]').text()).get(), ['Order context', 'Order containers']);
    assert.match(rows.eq(1).text().replace(/\s+/g, ' '), /Container \(L2\).*Draft/);
    assert.equal(rows.eq(0).find('[data-testid="diagram-name-link"]').attr('href'), '/Repository/C4DiagramDetail?setId=1&id=1');
});

test('a C4 diagram\'s properties saved are put to its route, with an empty Name nothing is sent; its Sync reaches its route', () => {
    const puts = [];
    const view = open('c4Diagram', $httpBackend => {
        answerDiagram($httpBackend);
        $httpBackend.whenPUT('/api/C4Diagrams/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
        $httpBackend.whenPOST('/api/C4Diagrams/1/links/synchronize').respond((method, url, data) => { puts.push(data); return [200, { LinksCreated: 2, LinksRemoved: 0, Warnings: [] }]; });
    });
    view.flush();
    view.act($ => $('[data-testid="sync-proceed-btn"]').trigger('click'));
    assert.match(view.text('[data-testid="sync-result-summary"]'), /2 link\(s\) created/);
    assert.deepEqual(puts.splice(0), ['{"AddOnly":true}']);
    view.act($ => $('[data-testid="view-edit-properties-btn"]').trigger('click'));
    assert.equal(view.$('#c4EditName').val(), 'Order context');
    const save = view.$('#c4EditPropertiesModal .modal-footer button:contains(Save)').first();
    view.act($ => $('#c4EditDescription').val('How orders reach the ERP').trigger('input'));
    view.act(() => save.trigger('click'));
    assert.equal(puts.length, 1);
    assert.equal(puts[0].C4DiagramId, 1);
    assert.equal(puts[0].Description, 'How orders reach the ERP');

    view.act($ => $('#c4EditName').val('').trigger('input'));
    view.act(() => save.trigger('click'));
    assert.equal(puts.length, 1);
});

test('a diagram in a set: Print, SVG, Navigate with its state badges and Permanently Delete reach their routes', () => {
    const calls = [];
    const view = open('c4DiagramInSet', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/2').respond(collection([{ C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order containers', DiagramState: 3 }]));
        $httpBackend.whenGET('/api/C4Diagrams/2/mermaid').respond(200, 'C4Context\n  System(shop, "Web shop")');
        $httpBackend.whenGET('/api/C4Diagrams/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/C4Diagrams/2/export.svg').respond(() => { calls.push('svg'); return [200, '<svg/>']; });
        $httpBackend.whenGET(/^\/api\/C4Diagrams\/2\/links$|scope-coverage$/).respond([]);
        const link = (id, name, state) => ({ TargetC4DiagramId: id, TargetDiagramSetId: 1, TargetDiagramName: name, TargetDiagramState: state, PillKind: 2 });
        $httpBackend.whenGET('/api/C4Diagrams/2/view-mode').respond({ GroupedLinks: { Parent: [link(1, 'Order context', 1)], Children: [link(3, 'Order components', 2)] } });
        $httpBackend.whenDELETE('/api/C4Diagrams/2').respond(() => { calls.push('delete'); return [204, '']; });
    }, window => { window.print = () => calls.push('print'); window.URL.createObjectURL = () => 'blob:svg'; });
    view.flush();
    view.act($ => $('[ng-click="printDiagram()"]').first().trigger('click'));
    view.act($ => $('[ng-click="exportImage(\'svg\')"]').trigger('click'));
    view.act($ => $('.c4-scope-navigation-dropdown .dropdown-toggle').trigger('click'));
    assert.deepEqual(view.$('[data-testid="navigate-pill"]').map((i, p) => view.$(p).attr('data-pill-kind')).get(), ['zoom-out', 'zoom-out']);
    view.act($ => $('[data-testid="navigate-state-filters"] button:contains(Draft)').trigger('click'));
    assert.equal(view.text('[data-testid="navigate-pill"]'), 'Zoom out Order context');
    view.act($ => $('[data-testid="view-edit-properties-btn"]').trigger('click'));
    view.act($ => $('[data-testid="edit-properties-delete-btn"]').trigger('click'));
    view.act($ => $('#ConfirmModalDeleteEditedDiagram button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls, ['print', 'svg', 'delete']);
});
