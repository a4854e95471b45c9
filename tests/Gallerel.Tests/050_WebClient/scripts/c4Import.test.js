const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('a set\'s Import validates the markup, takes its scope, resolves its elements and applies the diagram to the set', async () => {
    const validated = title => ({ IsValid: true, ParsedDiagram: { DiagramType: 2, DiagramTitle: title, Relationships: [{ SourceAlias: 'shop', TargetAlias: 'erp', Label: 'Sends orders' }] },
        EntityMatches: [{ ImportAlias: 'erp', ImportName: 'ERP', EntityKind: 2, MatchStatus: 2, CanCreate: true, CandidateEntities: [], AllowedBindings: [2] }] });
    const sent = [];
    const page = open('c4ImportSet', $httpBackend => {
        $httpBackend.whenGET('/api/C4DiagramSets/1').respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform', DiagramMode: 1 }]));
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([])); // the role modal of the set's Edit
        $httpBackend.whenGET(/^\/api\/(Integrations|C4ComponentTypes)\?/).respond(collection([])); // the BizTalk wizard's Integration and the Component Type pickers
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?/).respond(collection([{ C4DiagramId: 4, C4DiagramSetId: 1, Name: 'Orders' }]));
        $httpBackend.whenPOST('/api/C4Diagrams/import/validate').respond((m, u, body) => { sent.push(JSON.parse(body)); return [200, collection([validated('Orders')])]; });
        $httpBackend.whenGET('/api/Systems?filter=Web&numberOfItems=25&page=1').respond(collection([{ SystemId: 3, Name: 'Webshop' }]));
        $httpBackend.whenPOST('/api/C4Diagrams/import/apply').respond((m, u, body) => { sent.push(JSON.parse(body)); return [201, collection([{ C4DiagramId: 9 }])]; });
    });
    page.flush();
    page.act($ => $('[data-testid="set-import-btn"]').trigger('click'));
    page.act($ => $('.c4-import-markup-textarea').val('C4Container\n  title Orders\n  Container(erp, "ERP")').trigger('input'));
    await new Promise(done => setTimeout(done, 600)); // the markup is validated once the typing stops
    page.flush();
    // The markup's title names a diagram the set holds: Next is refused until the name is another.
    const next = page.$('[data-testid="import-step1-next"]');
    assert.equal(page.$('#importDiagramName').val(), 'Orders');
    assert.ok(next.prop('disabled'));
    page.act($ => $('#importDiagramName').val('Order containers').trigger('input'));
    page.act(() => next.trigger('click'));
    assert.deepEqual([sent[1].SourceFormat, sent[1].DiagramTypeOverride, sent[1].MermaidMarkup.split('\n')[0]], [0, 2, 'C4Container']);
    // Scope: a System found by name; then Review: Resolve All creates the new element, and Import applies to the set.
    page.act($ => $('[data-testid="import-scope-search-input"]').val('Web').trigger('input'));
    page.act($ => { $('[data-testid="import-scope-use-button"]').trigger('click'); $('[data-testid="import-step2-next"]').trigger('click'); });
    page.act($ => { $('[data-testid="import-resolve-all"]').trigger('click'); $('button[ng-click="applyImport()"]').trigger('click'); });
    const applied = sent[2];
    assert.deepEqual([applied.C4DiagramSetId, applied.DiagramName, applied.DiagramLevel, applied.SelectedSubjectEntityType, applied.SelectedSubjectEntityId],
        [1, 'Order containers', 2, 1, 3]);
    assert.deepEqual(applied.ConflictResolutions.map(r => [r.ImportAlias, r.Resolution, r.TargetName]), [['erp', 2, 'ERP']]);
});
