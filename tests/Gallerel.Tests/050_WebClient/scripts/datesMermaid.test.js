const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('the End Points list shows when an end point first and last saw an event', () => {
    const list = open('allRightsEndPoints', $httpBackend => $httpBackend.whenGET(/^\/api\/EndPoints\?/).respond(collection([
        { EndPointId: 1, Name: 'Orders queue', EventCount: 3, EventFirstSeen: '2026-12-18T10:00:00+01:00', EventLastSeen: '2026-12-19T11:30:00+01:00' }])));
    list.flush();
    const first = list.$('tr[ng-repeat^="endPoint in $data"] span[title^="First time"]');
    assert.equal(first.contents().first().text(), list.window.moment('2026-12-18T09:00:00Z').format('YYYY-MM-DD HH:mm:ss'));
    assert.match(first.attr('title'), /:: 2026-12-18 10:00:00 \+01:00$/);
});

test('a C4 diagram is drawn by Mermaid from its markup', async () => {
    const view = open('c4Diagram', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/1').respond(collection([{ C4DiagramId: 1, C4DiagramSetId: 0, Name: 'Order context' }]));
        $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond(200, 'C4Context\n  System(shop, "Web shop")\n  System(erp, "ERP")\n  Rel(shop, erp, "sends orders to")');
        $httpBackend.whenGET('/api/C4Diagrams/CustomMetaDatas').respond(collection([]));
    });
    view.flush();
    for (let i = 0; i < 50 && !view.$('#mermaid-c4-view > svg').length; i++) await new Promise(r => setTimeout(r, 100));
    const texts = view.$('#mermaid-c4-view svg text').map((i, t) => view.$(t).text()).get();
    assert.deepEqual(texts.filter(t => !t.startsWith('[')), ['Web shop', 'ERP', 'sends orders to']);
});
