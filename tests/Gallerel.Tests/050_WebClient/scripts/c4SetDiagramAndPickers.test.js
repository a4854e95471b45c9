// A diagram in a set (its related diagrams, steps and Navigate), the C4 import's Resolve choices,
// the create-diagram modal's Architectural Scope search and the diagram-set selector (the create modal, the BizTalk wizard).
const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

const names = (page, selector) => page.$(selector).map((i, e) => page.$(e).text().replace(/\s+/g, ' ').trim()).get();

test('a diagram in a set lists its related diagrams from its links (Remove deletes those to one diagram), its steps from its Sequence, and Navigate the set\'s Landscape and scopes from its scope coverage', () => {
    const removed = [];
    const link = (id, node, target, name, type) => ({ LinkId: id, SourceDiagramId: 2, SourceNodeId: node, TargetDiagramId: target, TargetDiagramSetId: 1, TargetDiagramName: name, LinkType: type });
    const links = [link(7, 11, 3, 'Order components', 1), link(8, 12, 3, 'Order components', 1), link(9, 11, 1, 'Order context', 2)];
    const ref = (id, name, state) => ({ C4DiagramId: id, DiagramName: name, DiagramState: state });
    const coverage = { Rows: [
        { ScopeKey: 'landscape', Label: 'Landscape', RowKind: 'Landscape', Cells: { 0: { Diagrams: [ref(5, 'All systems', 1)] }, 1: { Diagrams: [] } } },
        { ScopeKey: 'system:1', Label: 'ERP', RowKind: 'System', ScopeEntityType: 1, ScopeEntityId: 1, Cells: { 1: { Diagrams: [ref(1, 'Order context', 1)] }, 4: { Diagrams: [ref(2, 'Order flow', 1), ref(6, 'Refund flow', 2)] } } },
        { ScopeKey: 'system:2', Label: 'Shop', RowKind: 'System', ScopeEntityType: 1, ScopeEntityId: 2, Cells: { 2: { Diagrams: [ref(4, 'Shop containers', 2)] } } }] };
    const page = open('c4DiagramInSet', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/2').respond(collection([{ C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order flow', DiagramType: 4, DiagramState: 1, ScopeEntityType: 1, ScopeEntityId: 1 }]));
        $httpBackend.whenGET('/api/C4Diagrams/2/mermaid').respond(200, 'C4Context\n  System(shop, "Web shop")');
        $httpBackend.whenGET('/api/C4Diagrams/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/C4Diagrams/2/links').respond(() => [200, links.filter(l => !removed.includes(l.LinkId))]);
        $httpBackend.whenDELETE(/^\/api\/C4Diagrams\/2\/links\/\d+$/).respond((method, url) => { removed.push(+url.split('/').pop()); return [204, '']; });
        $httpBackend.whenGET('/api/C4Diagrams/2/Sequence').respond(collection([{ Participants: [{ Id: 'n11', Name: 'Web shop' }, { Id: 'n12', Name: 'ERP' }],
            Steps: [{ Number: 1, FromId: 'n11', ToId: 'n12', Label: 'places the order', Technology: 'HTTPS' }, { Number: 2, FromId: 'n12', ToId: 'n11', Label: 'confirms it' }] }]));
        $httpBackend.whenGET('/api/C4Diagrams/2/view-mode').respond({ GroupedLinks: {} });
        $httpBackend.whenGET('/api/C4DiagramSets/1/scope-coverage').respond(coverage);
    });
    page.flush();
    assert.equal(page.text('[data-testid="diagram-title"]'), 'Order flow');
    assert.deepEqual(names(page, '[data-testid="related-diagram-link"] .c4-link-entry-name'), ['Order components', 'Order context']);
    assert.equal(page.$('[data-testid="related-diagram-link"]').first().attr('href'), '/Repository/C4DiagramDetail?setId=1&id=3');
    assert.deepEqual(names(page, '[data-testid="steps-list"] .c4-step-title, [data-testid="steps-list"] .c4-steps-node-names'), ['places the order', 'Web shop ERP', 'confirms it', 'ERP Web shop']);

    // Remove, confirmed: both links to Order components.
    page.act($ => $('[data-testid="related-diagram-remove-btn"]').first().trigger('click'));
    assert.match(page.text('#ConfirmModalRemoveRelatedDiagramTarget'), /Found 2 matching link\(s\)/);
    page.act($ => $('#ConfirmModalRemoveRelatedDiagramTarget button:contains(Yes)').trigger('click'));
    assert.deepEqual(removed, [7, 8]);
    assert.deepEqual(names(page, '[data-testid="related-diagram-link"] .c4-link-entry-name'), ['Order context']);
    assert.equal(page.text('[data-testid="related-remove-result"] strong'), '2 link(s) to Order components removed.');

    // Navigate: the Landscape's diagrams, then each scope's by level (this diagram's scope first in the list, marked); Draft off hides the drafts.
    page.act($ => $('.c4-scope-navigation-dropdown .dropdown-toggle').trigger('click'));
    const groups = () => page.$('.c4-scope-navigation-dropdown [ng-repeat^="scopeGroup in"]').map((i, g) => page.$(g).find('h6').text().trim() + ': ' +
        page.$(g).find('[data-testid="navigate-level"]').map((j, l) => names(page, page.$(l).children('div').first()) + ' ' + names(page, page.$(l).find('[data-testid="navigate-diagram"]')).join(', ')).get().join('; ')).get();
    assert.deepEqual(names(page, '.c4-scope-navigation-dropdown > .dropdown-menu > div[ng-if^="scopeNavigation.parentTargets"] [data-testid="navigate-diagram"]'), ['All systems']);
    assert.deepEqual(groups(), ['ERP: Context (L1) Order context; Dynamic (L4) Order flow, Refund flow Draft', 'Shop: Container (L2) Shop containers Draft']);
    assert.ok(page.$('.c4-scope-navigation-dropdown h6:contains(ERP)').hasClass('text-primary'));
    page.act($ => $('[data-testid="navigate-state-filters"] button:contains(Draft)').trigger('click'));
    assert.deepEqual(groups(), ['ERP: Context (L1) Order context; Dynamic (L4) Order flow']);
});

test('the C4 import\'s Resolve modal creates a System with the Position Hint and a Domain with the Default Boundary Type chosen, which Import applies', async () => {
    const match = (alias, name, kind) => ({ ImportAlias: alias, ImportName: name, EntityKind: kind, MatchStatus: 2, CanCreate: true, CandidateEntities: [], AllowedBindings: [] });
    const sent = [];
    const page = open('c4ImportSet', $httpBackend => {
        $httpBackend.whenGET('/api/C4DiagramSets/1').respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform', DiagramMode: 0 }]));
        $httpBackend.whenGET(/^\/api\/(Roles|Integrations|C4ComponentTypes|C4Diagrams|Systems|Domains)\?/).respond(collection([]));
        $httpBackend.whenPOST('/api/C4Diagrams/import/validate').respond(() => [200, collection([{ IsValid: true, ParsedDiagram: { DiagramType: 0, DiagramTitle: 'Orders' },
            EntityMatches: [match('customer', 'Customer', 0), match('sales', 'Sales', 1)] }])]);
        $httpBackend.whenPOST('/api/C4Diagrams/import/apply').respond((m, u, body) => { sent.push(JSON.parse(body)); return [201, collection([{ C4DiagramId: 9 }])]; });
    }, window => { window.location.assign = () => { }; });
    page.flush();
    page.act($ => $('[data-testid="set-import-btn"]').trigger('click'));
    page.act($ => $('.c4-import-markup-textarea').val('C4Context\n  title Orders\n  Person(customer, "Customer")').trigger('input'));
    await new Promise(done => setTimeout(done, 600)); // the markup is validated once the typing stops
    page.flush();
    page.act($ => $('[data-testid="import-step1-next"]').trigger('click'));
    // Each row's Resolve: Create New, a choice picked in the modal's picker.
    const pick = (row, picker, choice) => {
        page.act($ => $(`tr:contains(${row}) [ng-click="openImportResolveModal(match)"]`).first().trigger('click'));
        page.act($ => $('#c4ImportResolveModal a:contains(Create new)').trigger('click'));
        page.act($ => $(`#c4ImportResolveModal [ng-model="${picker}"] .ui-select-toggle`).trigger('click'));
        page.act($ => $(`#c4ImportResolveModal [ng-model="${picker}"] .ui-select-choices-row:contains(${choice})`).trigger('click'));
        page.act($ => $('#c4ImportResolveModal button[ng-click="confirmImportResolve(true)"]').trigger('click'));
    };
    pick('Customer', 'importResolveFormData.c4PositionHint', 'Place at Bottom');
    pick('Sales', 'importResolveSelectedBoundaryType', 'Enterprise Boundary');
    page.act($ => $('button[ng-click="applyImport()"]').trigger('click'));
    assert.deepEqual(sent[0].ConflictResolutions.map(r => [r.ImportAlias, r.Resolution, r.C4PositionHint, r.DefaultBoundaryType]), [['customer', 2, 2, null], ['sales', 2, null, 3]]);
});

test('New Diagram: a layered Container diagram takes the System searched for as its Architectural Scope (Create waits for one), Clear drops it; the set selector picks another set or a new one, which Create posts first once it has a name', () => {
    const calls = [];
    const sets = [{ C4DiagramSetId: 1, Name: 'Order platform', DiagramMode: 1, Tags: [] }, { C4DiagramSetId: 2, Name: 'Shop sketches', DiagramMode: 0, Tags: [{ TagId: 4, Name: 'Shop' }] }];
    const page = open('c4SetAllRights', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        for (const verb of ['GET', 'POST']) $httpBackend.when(verb, /^\/api\//).respond((method, url, data) => {
            url = decodeURIComponent(url);
            if (method === 'POST') calls.push([url, JSON.parse(data)]);
            if (url === '/api/C4DiagramSets/1') return [200, collection([sets[0]])];
            if (url.startsWith('/api/C4DiagramSets?')) return [200, collection(sets)];
            if (url.startsWith('/api/Systems?filter=ER&')) return [200, collection([{ SystemId: 3, Name: 'ERP' }])];
            if (url === '/api/C4DiagramSets') return [201, collection([{ C4DiagramSetId: 7, Name: 'Returns', DiagramMode: 1 }])];
            return [200, method === 'POST' ? collection([{ C4DiagramId: 9, C4DiagramSetId: 1 }]) : collection([])];
        });
    });
    page.flush();
    const modal = '#CreateC4DiagramModal', create = page.$(modal + ' .modal-footer button:contains(Create)');
    page.act($ => $('[data-testid="set-new-diagram-btn"]').first().trigger('click'));
    assert.deepEqual(names(page, modal + ' #c4PickerStoredTable tbody tr[ng-repeat] td:first-child'), ['Order platform', 'Shop sketches']);
    assert.equal(page.text(modal + ' #c4PickerSelectedName'), 'Order platform');
    page.act($ => $('#c4DiagramName').val('Order containers').trigger('input'));
    page.act($ => $(modal + ' [ng-model="newDiagram.Level"] .ui-select-toggle').trigger('click'));
    page.act($ => $(modal + ' [ng-model="newDiagram.Level"] .ui-select-choices-row:contains(Container)').trigger('click'));
    // No scope yet: Create waits.
    assert.ok(create.prop('disabled'));
    page.act($ => $('#c4DiagramScopeSearch').val('ER').trigger('input'));
    const useErp = () => page.act($ => $(modal + ' button[ng-click="createSelectScopeEntity(item)"]:contains(ERP)').trigger('click'));
    useErp();
    assert.match(page.text(modal + ' [data-testid="create-diagram-scope-group"] .alert'), /Using System architectural scope: ERP/);
    page.act($ => $(modal + ' button:contains(Clear)').trigger('click'));
    assert.ok(create.prop('disabled'));
    useErp();
    page.act(() => create.trigger('click'));
    assert.deepEqual(calls.splice(0), [['/api/C4Diagrams', { C4DiagramSetId: 1, Name: 'Order containers', Description: '', DiagramType: 2, DiagramState: 2, DiagramMode: 1, Tags: [], ScopeEntityType: 1, ScopeEntityId: 3 }]]);

    // Again: another set (Free Draw, needing no scope) is picked, then a new one, whose name Create waits for.
    page.act($ => $('#ConfirmModalOpenCreatedC4DiagramDesigner button:contains(No)').trigger('click'));
    page.act($ => $('[data-testid="set-new-diagram-btn"]').first().trigger('click'));
    page.act($ => $('#c4DiagramName').val('Shop context').trigger('input'));
    page.act($ => $(modal + ' #c4PickerStoredTable tr:contains(Shop sketches)').trigger('click'));
    assert.equal(page.text(modal + ' #c4PickerSelectedName'), 'Shop sketches');
    page.act($ => $(modal + ' [data-testid="c4-picker-new-set"]').trigger('click'));
    assert.ok(create.prop('disabled'));
    page.act($ => $('#createNewSetNameInput').val('Returns').trigger('input'));
    page.act(() => create.trigger('click'));
    assert.deepEqual(calls.map(c => [c[0], c[1].Name, c[1].C4DiagramSetId]), [['/api/C4DiagramSets', 'Returns', undefined], ['/api/C4Diagrams', 'Shop context', 7]]);
});

test('the Generate from BizTalk wizard generates into the set its set selector picks, or a new set of the name typed there', () => {
    const posts = [];
    const page = open('bizTalkC4DiagramSets', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments').respond([{ LogAgentValueId: 5, EnvironmentDisplayName: 'Production' }]);
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments/5/applications').respond([{ Name: 'Orders' }]);
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?/).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform', DiagramMode: 1 }]));
        $httpBackend.whenGET(/^\/api\//).respond([]); // the wizard's other lists: none
        $httpBackend.whenPOST('/api/C4/BizTalk/generate').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, { DiagramSetId: 1, DiagramsCreated: 3, Warnings: [] }]; });
    });
    page.flush();
    const wizard = page.$('#BizTalkC4WizardModal');
    const run = choose => {
        page.act($ => $('#BizTalkC4WizardModal').modal('show'));
        page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Orders)').trigger('click'));
        for (let step = 0; step < 4; step++) page.act(() => wizard.find('.modal-footer button:contains(Next)').trigger('click')); // Applications, Grounding, Diagram Types, Confirm
        choose();
        page.act(() => wizard.find('.modal-footer button:contains(Generate)').trigger('click'));
        page.act($ => $('#BizTalkC4WizardModal').modal('hide'));
    };
    run(() => page.act(() => wizard.find('#c4PickerStoredTable tr:contains(Order platform)').trigger('click')));
    run(() => {
        page.act(() => wizard.find('[data-testid="c4-picker-new-set"]').trigger('click'));
        page.act(() => wizard.find('#bizTalkCreateNewSetNameInput').val('Orders 2026').trigger('input'));
    });
    assert.deepEqual(posts.map(p => [p.DiagramSetName, p.ConflictResolution, p.ExistingDiagramSetId]), [['Order platform', 'update', 1], ['Orders 2026', undefined, undefined]]);
});
