const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// A monitor view's live tab in its customized columns, the columns dragged into order in the
// display fields modal, a resource's metrics.
const rows = (page, selector) => page.$(selector).map((i, row) => row.textContent.replace(/\s+/g, ' ').trim()).get();
const resources = $httpBackend => $httpBackend.whenGET('/localapi/MonitorViews/1/Resources?filter=&numberOfItems=1000&page=1').respond(collection([
    { ResourceId: 5, Name: 'ERP inbound queue', StatusCode: 2, LogText: '12 messages waiting', MonitorAgent: { Name: 'MSMQ agent', IsSupportingMetrics: true }, Category: { Name: 'Queue' } }]));

test('the live tab shows the columns saved with the monitor view', () => {
    const page = open('monitorViewColumns', resources);
    page.flush();
    assert.deepEqual(rows(page, '#MonitorViewLiveTab thead th'), ['', 'Category', '']);
    assert.deepEqual(rows(page, '#MonitorViewLiveTab tbody td').slice(0, 2), ['', 'Queue']);
});

test('a column dragged in the display fields modal\'s Selected tab moves there and is saved in that order', () => {
    let saved;
    const field = (id, name, order) => ({ DisplayFieldId: id, DisplayFieldType: 10, Order: order, ResourceDetail: { Name: name, DisplayName: name } });
    const page = open('adminMonitorView', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1').respond(collection([{ MonitorViewId: 1, Name: 'Queues', Roles: [{ RoleId: 2 }], ShowCustomizedColumns: 1, CustomizedColumns: [field(1, 'Name', 0), field(2, 'Category', 1)] }]));
        $httpBackend.whenPUT('/api/MonitorViews/1').respond((method, url, data) => { saved = JSON.parse(data); return [200, collection([saved])]; });
        $httpBackend.whenGET(/.*/).respond(collection([])); // the page's other lists
    });
    page.flush();
    page.act($ => $('#customized-tab button:contains(Edit)').trigger('click'));
    // The rows laid out one under the other (jsdom lays out nothing), then Name dragged below Category.
    const tbody = page.$('#display-fields-selected-tab-EditModalCustomizedColumns tbody');
    tbody.children('tr').each((i, row) => {
        const box = { top: 20 * i, bottom: 20 * i + 20, left: 0, right: 100, width: 100, height: 20 };
        row.getBoundingClientRect = () => box;
        row.getClientRects = () => [box];
        Object.defineProperties(row, { offsetHeight: { value: 20 }, offsetWidth: { value: 100 } });
    });
    const mouse = (type, y) => page.$.Event(type, { which: 1, pageX: 50, pageY: y });
    tbody.children('tr').eq(0).children('td').last().trigger(mouse('mousedown', 5));
    for (const y of [10, 35]) page.$(page.window.document).trigger(mouse('mousemove', y));
    page.$(page.window.document).trigger(mouse('mouseup', 35));
    page.flush();
    assert.deepEqual(rows(page, '#display-fields-selected-tab-EditModalCustomizedColumns tbody tr').map(r => r.split(' ').pop()), ['Category', 'Name']);
    page.act($ => $('#EditModalCustomizedColumns button:contains(Confirm)').trigger('click'));
    page.act($ => $('.footer button:contains(Save)').trigger('click'));
    assert.deepEqual(saved.CustomizedColumns.map(c => [c.DisplayFieldId, c.Order]), [[2, 0], [1, 1]]);
});

test('a resource\'s Metrics in its row\'s menu lists in its modal the metrics its monitoring agent offers', () => {
    const page = open('monitorViewColumns', $httpBackend => {
        resources($httpBackend);
        $httpBackend.whenGET('/api/Resources/5/Actions?monitorViewId=1').respond(collection([]));
        $httpBackend.whenGET('/api/Resources/5/Metrics?monitorViewId=1').respond(collection([
            { Name: 'queueDepth', DisplayName: 'Queue depth', Description: 'Messages waiting' }, { Name: 'age', DisplayName: 'Oldest message' }]));
    });
    page.flush();
    page.act($ => $('#MonitorViewLiveTab tbody tr button:contains(Action)').trigger('click'));
    page.act($ => $('#MonitorViewLiveTab tbody tr a:contains(Metrics)').trigger('click'));
    assert.ok(page.$('#ResourceMetricsModal').hasClass('show'));
    assert.match(page.text('#ResourceMetricsModal .modal-title'), /Metrics for 'ERP inbound queue'/);
    assert.deepEqual(rows(page, '#ResourceMetricsModal li'), ['Queue depth Messages waiting', 'Oldest message']);
});
