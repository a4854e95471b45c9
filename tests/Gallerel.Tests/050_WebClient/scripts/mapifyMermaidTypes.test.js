// The Mapify modal's openers and renderer, the Mermaid modal's other diagram types.
const test = require('node:test');
const assert = require('node:assert');
const path = require('path');
const { JSDOM } = require(path.resolve(__dirname, '../../../../050_Gallerel/node_modules/jsdom'));
const { open, collection } = require('./page');

const contracts = $httpBackend => {
    $httpBackend.whenGET(/^\/api\/Contracts\?/).respond(collection([{ ContractId: 1, Name: 'Order contract', TransportContract: { TransportContractId: 3, Name: 'Orders over FILE' } }]));
    $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([]));
};

test('a contract row\'s and a set page\'s Mapify open the Blazor modal on the item through the bridge its module registers', () => {
    const calls = [];
    const bridge = window => { window.gallerelMapifyBridge = { invokeMethodAsync: (...args) => { calls.push(args); return Promise.resolve(); } }; };
    const page = open('allRightsContracts', contracts, bridge);
    page.flush();
    page.act($ => $('a[ng-click^="openMapifyModal(MapTypeEnum.TransportContract"]').trigger('click'));
    assert.deepEqual(calls, [['OpenFromJs', 'TransportContract', 3, null, null, 1, 100]]);

    const set = open('c4DiagramSet', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4Diagram/).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([]));
    }, bridge);
    set.flush();
    set.act($ => $('button[ng-click="openSetMapify()"]').trigger('click'));
    assert.deepEqual(calls[1], ['OpenFromJs', 'C4DiagramSet', 1, null, null, 1, 100]);
});

test('the Mapify module draws an item\'s relations with d3 and answers what the modal reads; a refusal is answered as its message', async () => {
    const dom = new JSDOM('<svg id="g"></svg>', { runScripts: 'outside-only', url: 'http://localhost/Repository/Contracts' });
    dom.window.eval(require('fs').readFileSync(path.resolve(__dirname, '../../../../050_Gallerel/node_modules/d3/dist/d3.min.js'), 'utf8'));
    const asked = [], answers = [
        { status: 200, body: collection([{ Nodes: [{ Id: 'TransportContract_3', Label: 'Orders over FILE', Type: 'TransportContract', IconSource: 3, IconReference: '7' }, { Id: 'System_2', Label: 'Webshop', Type: 'System' }],
            Edges: [{ Source: 'TransportContract_3', Target: 'System_2', Label: 'runs on' }], FocalDescription: 'Orders as files' }]) },
        { status: 403, body: { Collection: { Error: { Message: 'A Mapify licence is required.' } } } }];
    Object.assign(global, { window: dom.window, document: dom.window.document,
        fetch: url => { asked.push(url); const a = answers.shift(); return Promise.resolve({ ok: a.status < 300, status: a.status, json: () => Promise.resolve(a.body) }); } });
    const mapify = await import(path.resolve(__dirname, '../../../../050_Gallerel/wwwroot/js/gallerel/mapifyModal.js'));

    const result = await mapify.initializeMapifyGraph('g', 'TransportContract', 3, 1, 100);
    assert.equal(asked[0], '/api/Mapify/Relations?entityType=TransportContract&entityId=3&depth=1&relationLimit=100');
    assert.deepEqual(result, { name: 'Orders over FILE', description: 'Orders as files', webSite: null, parentSetName: null, parentSetId: null, focusedEntityType: 'TransportContract',
        focusedIconSource: 3, focusedIconReference: '7', nodeCount: 2, isLimitReached: false });
    const svg = dom.window.document.getElementById('g');
    assert.equal(svg.querySelectorAll('.nodes circle').length, 2);
    assert.equal(svg.querySelector('.nodes image').getAttribute('href'), '/api/icons/resolve?source=custom&reference=7');
    assert.equal(svg.querySelector('.link-labels text').getAttribute('display'), 'none');
    mapify.toggleEdgeLabels('g', true);
    assert.equal(svg.querySelector('.link-labels text').getAttribute('display'), null);

    assert.deepEqual(await mapify.initializeMapifyGraph('g', 'TransportContract', 3, 1, 100), { errorMessage: 'A Mapify licence is required.' });
    mapify.destroyMapifyGraph('g');
    assert.equal(svg.childNodes.length, 0);
});

// Mermaid stands in with what it is asked to draw.
const drawing = markups => window => { window.mermaid = { render: (id, markup) => { markups.push(markup); return Promise.resolve({ svg: '<svg></svg>' }); } }; };

test('the Mermaid modal draws the item\'s relations as the diagram type chosen, and offers a type the graph gives nothing to show disabled with its reason', () => {
    const markups = [], graphs = [
        { Nodes: [{ Id: 'TransportContract_3', Label: 'Orders over FILE', Type: 'TransportContract' }, { Id: 'System_2', Label: 'Webshop', Type: 'System' }], Edges: [{ Source: 'TransportContract_3', Target: 'System_2', Label: 'runs on' }] },
        { Nodes: [{ Id: 'TransportContract_3', Label: 'Orders over FILE', Type: 'TransportContract' }], Edges: [] }];
    const page = open('allRightsContracts', $httpBackend => {
        contracts($httpBackend);
        $httpBackend.whenGET(/^\/api\/Mapify\/Relations\?/).respond(() => [200, collection([graphs.shift()])]);
    }, drawing(markups));
    page.flush();
    page.act($ => $('a[ng-click^="openMermaidModal(MapTypeEnum.TransportContract"]').trigger('click'));
    page.act($ => $('#MermaidModal button[data-diagram-type="erDiagram"]').trigger('click'));
    assert.equal(markups[1], 'erDiagram\n    n0["Orders over FILE"] {\n        string Type "Transport Contract"\n        string Id "3"\n    }\n    n1["Webshop"] {\n        string Type "System"\n        string Id "2"\n    }\n    n0 }o--o{ n1 : "runs on"');
    assert.equal(page.text('#MermaidModal .mermaid-diagram-type-toggle'), 'Entity-Relationship');
    page.act($ => $('#MermaidModal button[data-diagram-type="impact"]').trigger('click'));
    assert.match(markups[2], /^flowchart TD\n[\s\S]*class n0 focal\n    class n1 direct$/);

    // The item alone (no relations): the impact view it was left on has nothing to show, so the flowchart is drawn.
    page.act($ => $('#MermaidModal button[ng-click="refresh()"]').trigger('click'));
    assert.equal(markups[3], 'flowchart TD\n    n0["Orders over FILE"]');
    assert.equal(page.$('#MermaidModal button[data-diagram-type="impact"]').prop('disabled'), true);
    assert.equal(page.text('#MermaidModal button[data-diagram-type="impact"] .mermaid-diagram-type-reason'), 'The item has no outgoing relations.');
});
