const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// Mermaid stands in with what it is asked to draw.
const drawing = markups => window => { window.mermaid = { render: (id, markup) => { markups.push(markup); return Promise.resolve({ svg: '<svg></svg>' }); } }; };
const relations = { Nodes: [{ Id: 'TransportContract_3', Label: 'Orders over FILE' }, { Id: 'System_2', Label: 'Webshop' }], Edges: [{ Source: 'TransportContract_3', Target: 'System_2', Label: 'runs on' }] };

test('a list row\'s Full Details shows the item with its named and listed items, which open in its place', () => {
    const page = open('allRightsServices', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Services\?/).respond(collection([{ ServiceId: 4, Name: 'Order intake' }]));
        $httpBackend.whenGET('/api/Services/4').respond(collection([{ ServiceId: 4, Name: 'Order intake', Description: 'Takes orders', System: { SystemId: 2, Name: 'ERP' }, EndPoints: [{ EndPointId: 7, Name: 'Orders queue' }] }]));
        $httpBackend.whenGET('/api/Systems/2').respond(collection([{ SystemId: 2, Name: 'ERP', Services: [] }]));
    });
    page.flush();
    page.act($ => $('[ng-click^="showFull"]').first().trigger('click'));
    assert.equal(page.text('#EntityViewModal .card-header h5'), 'Order intake Id: 4');
    assert.equal(page.text('#EntityViewModal .repository-item-description'), 'Takes orders');
    assert.equal(page.text('#EntityViewModal .n-card-container .card'), 'End Points #1 Orders queue');
    assert.equal(page.$('#EntityViewModal a[href="/Repository/Service/4/Edit"]').length, 1);
    page.act($ => $('#EntityViewModal a[ng-click^="vm.navigate"]:contains(ERP)').trigger('click'));
    assert.match(page.text('#EntityViewModal .card-header h5'), /^ERP Id: 2$/);
});

test('a contract row\'s Mermaid draws its transport contract\'s relations as a flowchart; a relation limit below 100 asks for 100', () => {
    const asked = [], markups = [];
    const page = open('allRightsContracts', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Contracts\?/).respond(collection([{ ContractId: 1, Name: 'Order contract', TransportContract: { TransportContractId: 3, Name: 'Orders over FILE' } }]));
        $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Mapify\/Relations\?/).respond((method, url) => { asked.push(url); return [200, collection([relations])]; });
    }, drawing(markups));
    page.flush();
    page.act($ => $('a[ng-click^="openMermaidModal(MapTypeEnum.TransportContract"]').trigger('click'));
    assert.deepEqual(asked, ['/api/Mapify/Relations?depth=1&entityId=3&entityType=TransportContract&relationLimit=100']);
    assert.equal(page.text('#MermaidModal .modal-title'), 'Orders over FILE');
    assert.equal(markups[0], 'flowchart TD\n    n0["Orders over FILE"]\n    n1["Webshop"]\n    n0 -->|"runs on"| n1');
    page.act($ => $('#MermaidModal button[ng-click="rotateDirectionRight()"]').trigger('click'));
    assert.match(markups[1], /^flowchart LR\n/);
    page.act($ => $('#MermaidModal input[ng-model="m.relationLimit"]').val('5').trigger('input'));
    assert.match(asked[1], /relationLimit=100$/);
});

test('a service row\'s Show Landscape lists the integrations it is part of, each leading to its landscape', () => {
    const page = open('allRightsServices', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Services\?/).respond(collection([{ ServiceId: 4, Name: 'Order intake' }]));
        $httpBackend.whenGET('/api/Services/4/Integrations?numberOfItems=100').respond(collection([{ IntegrationId: 1, Name: 'Order flow' }]));
    });
    page.flush();
    page.act($ => $('a[ng-click^="openLandscapeDropdownMenuManager.integrationsListToggled"]').first().trigger('click'));
    assert.deepEqual(page.$('[data-what="integration-landscape"]').first().find('a[href]').get().map(a => a.getAttribute('href')), ['/Repository/IntegrationLandscape/1?search=service:4']);
});

test('a set\'s Mermaid draws the set\'s relations, a diagram\'s Mermaid its own markup', () => {
    const asked = [], markups = [];
    const set = open('c4DiagramSet', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4Diagram/).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([])); // the role modal of the set's Edit
        $httpBackend.whenGET(/^\/api\/Mapify\/Relations\?/).respond((method, url) => { asked.push(url); return [200, collection([{ Nodes: [{ Id: 'C4DiagramSet_1', Label: 'Order platform' }], Edges: [] }])]; });
    }, drawing(markups));
    set.flush();
    set.act($ => $('button[ng-click="openSetMermaid()"]').trigger('click'));
    assert.deepEqual(asked, ['/api/Mapify/Relations?depth=1&entityId=1&entityType=C4DiagramSet&relationLimit=100']);
    assert.equal(markups[0], 'flowchart TD\n    n0["Order platform"]');

    const diagram = open('c4Diagram', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/1').respond(collection([{ C4DiagramId: 1, Name: 'Order context' }]));
        $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond('C4Context\n  title Order context');
        $httpBackend.whenGET(/^\/api\//).respond(collection([]));
    });
    diagram.flush();
    diagram.window.mermaid.render = (id, markup) => { markups.push(markup); return Promise.resolve({ svg: '<svg></svg>' }); };
    diagram.act($ => $('button[ng-click="openMermaidView()"]').trigger('click'));
    assert.equal(diagram.text('#MermaidModal .modal-title'), 'Order context');
    assert.equal(markups[1], 'C4Context\n  title Order context');
});
