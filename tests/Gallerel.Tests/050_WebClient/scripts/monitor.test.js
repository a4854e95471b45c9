const test = require('node:test');
const assert = require('node:assert');
const { open, collection, answered } = require('./page');

test('monitor views list with their state, a monitor view lists its resources with theirs', () => {
    const views = [{ MonitorViewId: 1, Name: 'Queues', StatusCode: 2 }, { MonitorViewId: 2, Name: 'Files', StatusCode: 0 }];
    const list = open('monitorViews', $httpBackend => {
        $httpBackend.whenGET(/^\/localapi\/MonitorViews\?/).respond(collection(views));
    });
    list.flush();
    const rows = list.$('tr[ng-repeat^="monitorView in $data"]');
    assert.equal(rows.length, 2);
    assert.ok(rows.eq(0).hasClass('bg-danger') && rows.eq(1).hasClass('bg-success'));
    assert.match(rows.eq(0).text(), /Error[\s\S]*Queues/);

    let excluded;
    const view = open('monitorView', $httpBackend => {
        $httpBackend.whenGET('/localapi/MonitorViews/1/Resources?filter=&numberOfItems=1000&page=1').respond(collection([
            { ResourceId: 5, Name: 'ERP inbound queue', StatusCode: 2, LogText: '12 messages waiting', MonitorAgent: { Name: 'MSMQ agent' } },
            { ResourceId: 6, Name: 'ERP outbound queue', StatusCode: 0, LogText: 'empty', MonitorAgent: { Name: 'MSMQ agent' } }]));
        $httpBackend.whenPOST('/api/MonitorViews/1/ExcludeResource').respond((method, url, data) => { excluded = JSON.parse(data); return [200, collection([true])]; });
    });
    view.flush();
    const resources = view.$('#MonitorViewLiveTab tbody tr');
    assert.equal(resources.length, 2);
    assert.match(resources.eq(0).text().replace(/\s+/g, ' '), /Error ERP inbound queue MSMQ agent 12 messages waiting/);
    assert.match(resources.eq(1).text(), /OK/);

    view.act($ => {
        $('#MonitorViewLiveTab tbody tr').eq(1).find('input[type=checkbox]').trigger('click');
        $('#ConfirmModalExcludeFromMonitorView button:contains(Yes)').trigger('click');
    });
    assert.deepEqual(excluded, { ResourceId: 6 });
    assert.equal(view.$('#MonitorViewLiveTab input:checked').length, 0);
});

test('the monitor page\'s widget counts every monitor view: it sends no "null" state or integration', () => {
    const asked = [];
    const page = open('monitorViews', $httpBackend => {
        $httpBackend.whenGET(/^\/localapi\/MonitorViews\?/).respond((method, url) => {
            asked.push(url);
            return /null/.test(url) ? [400, {}] : [200, collection([{ MonitorViewId: 1, StatusCode: 2 }, { MonitorViewId: 2, StatusCode: 0 }])];
        });
    });
    page.flush();
    assert.ok(asked.length >= 2, asked.join());
    assert.deepEqual(asked.filter(url => /null/.test(url)), []);
    assert.match(page.text('#MonitorViewsChartWidget'), /OK: 1.*Error: 1 2 Monitor Views/);
});

test('a resource\'s history lists its monitor events as the web client answers them', () => {
    const page = open('resourceHistory', $httpBackend => {
        $httpBackend.whenGET('/localapi/MonitorViews/Resources/5/MonitorEvents').respond(answered('resourceHistory.json'));
    });
    page.flush();
    const rows = page.$('tr[ng-repeat^="history in histories"]');
    assert.equal(rows.length, 1);
    assert.match(rows.eq(0).text().replace(/\s+/g, ' '), /^ ?2026-12-\d\d \d\d:00:00 ?2 ?12 messages waiting/);
});

test('a resource\'s remote action runs from its row, and its modal shows the agent\'s answer through the agent\'s template', () => {
    const executed = [];
    const view = open('monitorView', $httpBackend => {
        $httpBackend.whenGET('/localapi/MonitorViews/1/Resources?filter=&numberOfItems=1000&page=1').respond(collection([
            { ResourceId: 5, Name: 'ERP inbound queue', StatusCode: 2, MonitorAgent: { Name: 'MSMQ agent' }, Category: { Name: 'Queue' }, Application: { Name: 'ERP' } }]));
        $httpBackend.whenGET('/api/Resources/5/Actions?monitorViewId=1').respond(collection([{ Name: 'details', DisplayName: 'Details', Method: 'GET' }]));
        $httpBackend.whenPOST('/api/Resources/5/ExecuteAction?monitorViewId=1').respond((method, url, data) => {
            executed.push(JSON.parse(data));
            return [200, { Collection: { Items: [{ Data: { Title: 'ERP inbound queue', Message: '12 <waiting>' } }], Template: { data: ['{{#items}}<p class="answer">{{data.Title}}: {{data.Message}}</p>{{/items}}', '<form data-action="Save"><input name="Limit" value="20" /></form>'] } } }];
        });
    });
    view.flush();
    view.act($ => $('#MonitorViewLiveTab tbody tr button:contains(Action)').trigger('click'));
    view.act($ => $('#MonitorViewLiveTab tbody tr a:contains(Details)').trigger('click'));
    assert.deepEqual(executed[0], { Name: 'details', Method: 'GET', Query: 'resourceName=ERP%20inbound%20queue&categoryName=Queue&applicationName=ERP', Body: null });
    assert.ok(view.$('#RemoteActionModal').hasClass('show'));
    assert.match(view.text('#RemoteActionModal .modal-title'), /Details ERP inbound queue/);
    assert.equal(view.text('#RemoteActionModal .answer'), 'ERP inbound queue: 12 <waiting>');
    // The answer's form runs the action it names, with its fields.
    view.act($ => $('#RemoteActionModal form').trigger('submit'));
    assert.equal(executed[1].Name, 'Save');
    assert.deepEqual(JSON.parse(executed[1].Body), { ResourceName: 'ERP inbound queue', CategoryName: 'Queue', ApplicationName: 'ERP', Data: '{"Limit":"20"}' });
});
