// The Mapify and Mermaid buttons where the page has their modals, and a saved map's Mapify mode.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

test('a diagram in a set shows Mapify and Mermaid, which open its modals; a monitor page, which has neither modal, shows neither', () => {
    const calls = [], markups = [];
    const page = open('c4DiagramInSet', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/2').respond(collection([{ C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order containers' }]));
        $httpBackend.whenGET('/api/C4Diagrams/2/mermaid').respond(200, 'C4Context\n  System(shop, "Web shop")');
        $httpBackend.whenGET(/^\/api\/Mapify\/Relations\?/).respond((method, url) => { calls.push(url); return [200, collection([{ Nodes: [{ Id: 'C4Diagram_2', Label: 'Order containers' }], Edges: [] }])]; });
        $httpBackend.whenGET(/^\/api\//).respond(collection([]));
    }, window => {
        window.gallerelMapifyBridge = { invokeMethodAsync: (...args) => { calls.push(args); return Promise.resolve(); } };
        window.mermaid = { render: (id, markup) => { markups.push(markup); return Promise.resolve({ svg: '<svg></svg>' }); } };
    });
    page.flush();
    page.act($ => $('button[ng-click="openMapifyModal(MapTypeEnum.C4Diagram, diagramId)"]').trigger('click'));
    page.act($ => $('button[ng-click="openMermaidModal(MapTypeEnum.C4Diagram, diagramId)"]').trigger('click'));
    assert.deepEqual(calls, [['OpenFromJs', 'C4Diagram', 2, null, null, 1, 100], '/api/Mapify/Relations?depth=1&entityId=2&entityType=C4Diagram&relationLimit=100']);
    assert.equal(page.text('#MermaidModal .modal-title'), 'Order containers');
    assert.equal(markups[0], 'flowchart TD\n    n0["Order containers"]');

    const monitor = rendered('resourceDetails');
    assert.match(monitor, /ng-disabled="articleLoading"/);
    assert.doesNotMatch(monitor, /Show in (Mapify|Mermaid)/);
});

test('a saved map\'s node enters Mapify mode on it, another node moves there, Back returns; Create map opens a new map with these settings', () => {
    const searches = [], opened = [];
    const ops = [{ MathematicalOperatorId: 1, DisplayName: 'Equals', Operator: '=' }];
    const structure = $httpBackend => {
        $httpBackend.whenGET('/api/Maps/GetMapStructure').respond(collection([{ AllRelations: [{ Item1: 3, Item2: 7 }], DefaultRelations: [], DefaultMapTypes: [3, 7] }]));
        $httpBackend.whenGET('/api/Maps/GetMapifyFields').respond(collection([{ Name: 'Exact match', MapifyField: { MapifyFieldId: 9, Name: 'ExactMatch', DisplayName: 'Exact match', MathematicalOperators: ops } }]));
        $httpBackend.whenPOST('/api/Maps/SearchMapRelations').respond((m, u, data) => {
            searches.push(JSON.parse(data));
            return [200, collection([{ MapObjects: [{ Id: 1, Type: 3, Name: 'Order intake' }, { Id: 7, Type: 7, Name: 'Orders queue' }], MapRelations: [{ Id: 1, Type: 3, OtherId: 7, OtherType: 7 }] }])];
        });
    };
    const map = open('map', $httpBackend => {
        $httpBackend.whenGET('/api/Maps/1/SearchMapRelations?numberOfItems=100&page=1').respond(collection([{ MapObjects: [{ Id: 1, Type: 3, Name: 'Order intake' }], MapRelations: [] }]));
        structure($httpBackend);
    }, window => { window.open = url => opened.push(url); });
    map.flush();
    const focus = () => searches[searches.length - 1].FilterGroups[0].Filters[0].Value;
    const mapify = (key, entry) => { map.act($ => $('.map-node[data-key="' + key + '"]').trigger('contextmenu')); map.act($ => $('a[ng-click="' + entry + '(currentItem)"]').trigger('click')); };
    mapify('3_1', 'enterMapifyFromSavedMap');
    assert.deepEqual([searches[0].SelectedMapTypes.sort(), searches[0].IncludeRelated, focus()], [[3, 7], true, '[1,3]']);
    mapify('7_7', 'mapifyNavigate');
    assert.equal(focus(), '[7,7]');
    assert.match(map.text('.mapify-history-current .dropdown-menu'), /Order intake.*Orders queue/);
    map.act($ => $('button[ng-click="mapifyBack()"]').trigger('click'));
    assert.equal(focus(), '[1,3]');
    assert.equal(map.$('button[ng-click="mapifyForward()"]').hasClass('ng-hide'), false);

    map.act($ => $('[ng-click="openCreateMapFromMapify()"]').trigger('click'));
    assert.match(opened[0], /^\/Repository\/Edit\?item=Map&settings=/);
    const created = open('mapNew', structure, window => window.history.replaceState(null, '', opened[0]));
    created.flush();
    assert.deepEqual([searches.length, focus(), searches[3].IncludeRelated], [4, '[1,3]', true]);
});
