// A BPM drawn with EJ2 (the bundles' ej2.min.js, run as served) in Full Details, its edit page's designer
// and Save, and the BPM search page's group list and log view.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

// jsdom lays nothing out: EJ2 measures its texts on a canvas and in SVG, which stand in here with a width per letter,
// and scrolls its toolbar's items into view.
function measures(window) {
    window.Element.prototype.scrollIntoView = () => { };
    window.HTMLCanvasElement.prototype.getContext = function () {
        return new Proxy({ measureText: text => ({ width: 7 * String(text).length }) }, { get: (context, key) => key in context ? context[key] : () => { } });
    };
    window.SVGElement.prototype.getBBox = function () { return { x: 0, y: 0, width: 7 * this.textContent.length, height: 14 }; };
}
const drawn = () => new Promise(resolve => setTimeout(resolve, 20)); // the diagram is drawn once the view shows it
const bpm = id => ({
    BPMId: id, Name: 'Order handling', Description: 'From order to invoice', Width: 700, Height: 324, LogViews: [{ LogViewId: 1 }],
    Lanes: [{ LaneId: 0, BPMId: id, DomainId: 5, Height: 120, Services: [{ ServiceId: 3, BPMId: id, LaneId: 0, PhaseId: 0, X: 70, Y: 30, Width: 100, Height: 50 }], Processes: [] },
        { LaneId: 1, BPMId: id, DomainId: 6, Height: 140, Services: [{ ServiceId: 4, BPMId: id, LaneId: 1, PhaseId: 1, X: 300, Y: 40, Width: 100, Height: 50 }], Processes: [{ ProcessBPMId: 7, BPMId: id, LaneId: 1, PhaseId: 0, X: 70, Y: 40, Width: 100, Height: 50 }] }],
    Phases: [{ PhaseId: 0, BPMId: id, Offset: 250 }, { PhaseId: 1, BPMId: id, Offset: 700 }],
    Connectors: [{ ConnectorId: 0, BPMId: id, Style: 0, Label: 'order', From_ServiceId: 3, To_ServiceId: 4, From_Port: 0, To_Port: 0 }]
});
function names($httpBackend) {
    $httpBackend.whenGET(/^\/api\/Services\/GetByServiceIds\?/).respond(collection([{ ServiceId: 3, Name: 'Order intake' }, { ServiceId: 4, Name: 'Book order' }]));
    $httpBackend.whenGET(/^\/api\/BPMs\/GetByBPMIds\?/).respond(collection([{ BPMId: 7, Name: 'Invoicing' }]));
    $httpBackend.whenGET(/^\/api\/Domains\/GetByDomainIds\?/).respond(collection([{ DomainId: 5, Name: 'Sales' }, { DomainId: 6, Name: 'ERP' }]));
}
const diagramOf = (page, id) => page.window.document.getElementById(id).ej2_instances[0];

test('Full Details draws a BPM read-only: its lanes with their domains, phases, services, sub-process and labelled connector where the BPM puts them', async () => {
    const page = open('allRightsBPMs', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/BPMs\?/).respond(collection([]));
        $httpBackend.whenGET('/api/BPMs/2').respond(collection([bpm(2)]));
        names($httpBackend);
    }, measures);
    page.flush();
    page.act(() => page.injector.get('EntityViewModalService').modal.open(page.window.MapTypeEnum.BPM, 2, 'Order handling'));
    await drawn();
    const host = page.$('[data-testid="entity-view-bpm-diagram"]');
    assert.ok(!host.hasClass('ng-hide'));
    const texts = host.find('#entityViewBpmDiagram text').map((i, t) => page.$(t).text()).get().join('|');
    for (const name of ['Order handling', 'Sales', 'ERP', 'Phase 1', 'Phase 2', 'Order intake', 'Book order', 'Invoicing', 'order']) assert.ok(texts.includes(name), name);
    const diagram = diagramOf(page, 'entityViewBpmDiagram'), lane = diagram.nameTable.swimlane.wrapper.bounds;
    const at = id => { const b = diagram.nameTable[id].wrapper.bounds; return [b.x - lane.x, b.y - lane.y, b.width, b.height]; };
    assert.deepEqual(at('service3'), [70, 40 + 24 + 30, 100, 50]); // below the BPM's header and the phases' headers
    assert.deepEqual(at('service4'), [300, 40 + 24 + 120 + 40, 100, 50]);
    assert.deepEqual(at('process7'), [70, 40 + 24 + 120 + 40, 100, 50]);
    assert.deepEqual([diagram.connectors[0].sourceID, diagram.connectors[0].targetID], ['service3', 'service4']);
    assert.equal(host.find('[data-bpm-host="palette"]').children().length, 0); // no palette nor toolbar: read-only
});

test('the BPM edit page\'s Save waits for the designer, then PUTs the BPM with a moved service where the diagram holds it; an empty Name is refused', async () => {
    const puts = [];
    const page = open('bpmDesigner', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/1').respond(collection([bpm(1)]));
        $httpBackend.whenGET('/api/BPMs/CustomMetaDatas').respond(collection([]));
        names($httpBackend);
        $httpBackend.whenPUT('/api/BPMs/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    }, measures);
    page.flush();
    const save = () => page.$('button[title=Save]');
    assert.ok(save().prop('disabled'));
    page.act($ => $('[data-testid="bpm-designer-tab"]').trigger('click'));
    await drawn();
    const diagram = diagramOf(page, 'bpmDesigner');
    assert.ok(page.$('#bpmDesigner-symbolpalette').children().length > 0 && page.$('#bpmDesigner-toolbar').children().length > 0);
    page.act(() => diagram.drag(diagram.nameTable.service3, 40, 0));
    await drawn();
    page.act(() => { });
    assert.ok(!save().prop('disabled'));

    page.act($ => $('#Name').val('').trigger('input'));
    page.act($ => save().trigger('click'));
    assert.equal(puts.length, 0);
    assert.ok(!page.$('[ng-show^="baseNameForm.Name.$error.required"]').hasClass('ng-hide'));

    page.act($ => $('#Name').val('Order handling').trigger('input'));
    page.act($ => save().trigger('click'));
    assert.equal(puts.length, 1);
    const [sales, erp] = puts[0].Lanes;
    assert.deepEqual([sales.DomainId, sales.Height, erp.DomainId, erp.Height], [5, 120, 6, 140]);
    assert.deepEqual(sales.Services.map(s => [s.ServiceId, s.LaneId, s.PhaseId, s.X, s.Y, s.Width, s.Height]), [[3, 0, 0, 110, 30, 100, 50]]);
    assert.deepEqual(erp.Services.map(s => [s.ServiceId, s.LaneId, s.PhaseId, s.X, s.Y]), [[4, 1, 1, 300, 40]]);
    assert.deepEqual(erp.Processes.map(p => [p.ProcessBPMId, p.LaneId, p.PhaseId, p.X, p.Y]), [[7, 1, 0, 70, 40]]);
    assert.deepEqual(puts[0].Phases.map(p => p.Offset), [250, 700]);
    assert.deepEqual(puts[0].Connectors.map(c => [c.From_ServiceId, c.To_ServiceId, c.Label, c.Style]), [[3, 4, 'order', 0]]);
    assert.ok(save().prop('disabled')); // saved
});

test('the BPM search lists the Log View\'s groups a page at a time and draws the BPM with the chosen group\'s events per service', async () => {
    const searches = [];
    const page = open('bpmSearch', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/2').respond(collection([bpm(2)]));
        $httpBackend.whenGET('/api/BPMs/2/LogViews').respond(collection([{ LogViewId: 1, Name: 'Orders' }]));
        $httpBackend.whenGET('/api/LogViews/1').respond(collection([{ LogViewId: 1, Name: 'Orders', UserPermissions: [{ ObjectType: 640, Permitted: true }],
            GroupByFields: [{ DisplayFieldType: 3, SearchField: { SearchFieldId: 11, Name: 'OrderNumber' } }] }]));
        $httpBackend.whenGET('/Log/FlowSearchForm/1?bpmId=2').respond(rendered('bpmSearchForm'));
        $httpBackend.whenGET(/^\/api\/Resources\/StatusByServiceIds\?/).respond(collection([{ 3: 2, 4: 0 }]));
        names($httpBackend);
        $httpBackend.whenGET(/^\/api\/Search\/FlowSearch\?/).respond((method, url) => {
            const query = Object.fromEntries(new URL(url, 'http://localhost').searchParams), json = JSON.parse(query.searchJson);
            searches.push(query);
            if (query.getServicesByTransportContracts) return [200, collection([
                { Service: { ServiceId: 3, Name: 'Order intake' }, Event: { EventId: 'e1', LogText: 'Order 4711 received', LogDateTime: '2026-12-18T10:00:00+00:00' }, TotalNumberOfEvents: 2, Events: [] },
                { Service: { ServiceId: 4, Name: 'Book order' }, Event: { EventId: 'e2', LogText: 'Order 4711 booked', LogDateTime: '2026-12-18T10:01:00+00:00' }, TotalNumberOfEvents: 1, Events: [] }])];
            const page = json.Page, groups = [1, 2].map(i => ({ Data: { Values: ['47' + page + i], NumberOfEvents: 3, FirstLogDateTime: '2026-12-18T10:00:00+00:00', LastLogDateTime: '2026-12-18T10:01:00+00:00', LogStatusCodeType: 4 },
                Links: [{ Rel: 'events', Href: 'http://api/Search/FlowSearch?logViewId=1&searchJson=' + encodeURIComponent(JSON.stringify({ IsPartOfGroup: true, Value: '47' + page + i })) }] }));
            return [200, { Collection: { Items: groups, Pagination: { TotalNumberOfItemsAvailable: 12 } } }]; // with the groups' links
        });
    }, measures);
    page.flush();
    page.act(() => page.submit('.bpm-search-form'));
    await drawn();
    page.flush();
    const grouped = JSON.parse(searches[0].searchJson);
    assert.deepEqual([searches[0].serviceIds, grouped.GroupBy, grouped.Page], ['3,4', [{ Id: 11, Type: 3 }], 1]);
    assert.equal(page.text('.bpm-search-groups h6'), '12 groups found');
    assert.equal(page.$('.bpm-search-groups thead th:eq(1)').text(), 'OrderNumber');
    assert.deepEqual(page.$('.bpm-search-groups tbody tr').map((i, tr) => page.$(tr).find('td:eq(1)').text()).get(), ['4711', '4712']);
    // the first group is shown: its events' search, per service
    assert.deepEqual([searches[1].getServicesByTransportContracts, JSON.parse(searches[1].searchJson).Value], ['true', '4711']);
    assert.deepEqual(page.$('#bpmLogViewDiagram .bpm_diagram_eventcount').map((i, b) => page.$(b).text()).get().sort(), ['1', '2']);
    assert.equal(page.$('.bpm-log-view tbody.border-top').length, 2);

    page.act($ => $('.bpm-search-groups button[title="Next page"]').trigger('click'));
    assert.equal(JSON.parse(searches[2].searchJson).Page, 2);
    assert.equal(page.text('.bpm-search-groups span.page-link'), 'Page 2 of 2');

    // the panes: side by side, then above each other, as kept in localStorage
    const split = page.$('.bpm-search-split');
    assert.equal(split.css('flex-direction'), 'row');
    page.act($ => $('[data-testid="bpm-search-orientation-toggle"]').trigger('click'));
    assert.equal(split.css('flex-direction'), 'column');
    assert.equal(page.window.localStorage.getItem('gallerel-bpm-search-horizontal'), 'true');
});
