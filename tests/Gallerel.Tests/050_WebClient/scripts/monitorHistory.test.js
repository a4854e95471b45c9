const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

const rows = (page, selector) => page.$(selector).map((i, row) => row.textContent.replace(/\s+/g, ' ').trim()).get();

test('the monitor views\' timeline and a monitor view\'s History, Resource History and Repository Model tabs show what the Web API answers', () => {
    const list = open('monitorViews', $httpBackend => {
        // OK since before the last 24 hours, Error for the last hour.
        const ago = hours => new Date(Date.now() - hours * 36e5).toISOString();
        $httpBackend.whenGET('/api/MonitorViews/StatusHistory?alwaysIncludePreviousAndNext=true').respond(collection([
            { MonitorView: { MonitorViewId: 1, Name: 'Queues' }, Previous: { DateTime: ago(48), StatusCode: 0 }, List: [{ DateTime: ago(1), StatusCode: 2 }] }]));
        $httpBackend.whenGET(/.*/).respond(collection([])); // the page's list
    });
    list.flush();
    assert.equal(list.$('#MonitorViewTimeline .vis-item').length, 0);
    // Their ng-click alone: the link's own click would also move the page to its anchor ($location).
    list.act($ => $('.monitor-timeline a[data-toggle=collapse]').triggerHandler('click'));
    assert.deepEqual(rows(list, '#MonitorViewTimeline .vis-label'), ['Queues']);
    assert.deepEqual(rows(list, '#MonitorViewTimeline .vis-item'), ['OK', 'Error']);
    list.window.close(); // vis-timeline's resize timer would keep the test running

    const view = open('monitorViewTabs', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1/StatusHistory').respond(collection([{ MonitorView: { MonitorViewId: 1 }, List: [{ DateTime: '2026-12-18T09:00:00', StatusCode: 0 }, { DateTime: '2026-12-18T10:00:00', StatusCode: 2 }] }]));
        $httpBackend.whenGET('/api/MonitorEvents/StatusHistory?monitorViewId=1').respond(collection([{ Resource: { ResourceId: 5, Name: 'ERP inbound queue' },
            List: [{ LogDateTime: '2026-12-18T10:00:00+00:00', StatusCode: 2, LogText: '12 messages waiting' }, { LogDateTime: '2026-12-18T11:00:00+00:00', StatusCode: 0, LogText: 'empty' }] }]));
        $httpBackend.whenGET('/Repository/FullIntegrationInformation?integrationId=1').respond('<div class="full-repository-table">Order flow: 2 services</div>');
        $httpBackend.whenGET(/.*/).respond(collection([])); // the live tab's resources
    });
    view.flush();
    view.act($ => $('a[href="#monitorViewHistoryTab_1"]').triggerHandler('click'));
    assert.deepEqual(rows(view, '#monitorViewHistoryTab_1 tbody tr'), ['2026-12-18 10:00:00 Error Error', '2026-12-18 09:00:00 OK OK']);
    view.act($ => $('a[href="#resourceHistoryTab_1"]').triggerHandler('click'));
    const history = rows(view, '#resourceHistoryTab_1 tbody tr');
    assert.equal(history.length, 2);
    assert.match(history[0], /^2026-12-18 \d\d:00:00 OK OK ERP inbound queue empty$/);
    assert.match(history[1], /Error Error ERP inbound queue 12 messages waiting$/);
    assert.equal(view.$('#resourceHistoryTab_1 a').first().attr('href'), '/Monitor/ResourceHistoryDetails/5?monitorViewId=1');
    view.act($ => $('a[href="#repositoryTab_1"]').triggerHandler('click'));
    assert.equal(view.text('#repositoryTab_1 .full-repository-table'), 'Order flow: 2 services');
});

test('the customized columns picked in the display fields modal, renamed and removed on the panel, are in the saved monitor view', () => {
    let saved;
    const field = (id, name) => ({ DisplayFieldId: id, DisplayFieldType: 10, ResourceDetail: { Name: name, DisplayName: name } });
    const page = open('adminMonitorView', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1').respond(collection([{ MonitorViewId: 1, Name: 'Queues', Roles: [{ RoleId: 2 }], ShowCustomizedColumns: 0, CustomizedColumns: [Object.assign(field(1, 'Name'), { Order: 0 })] }]));
        $httpBackend.whenGET(/^\/api\/DisplayFields\?.*viewType=128/).respond(collection([field(1, 'Name'), field(2, 'LogText'), field(3, 'Category')]));
        $httpBackend.whenPUT('/api/MonitorViews/1').respond((method, url, data) => { saved = JSON.parse(data); return [200, collection([saved])]; });
        $httpBackend.whenGET(/.*/).respond(collection([])); // the page's other lists
    });
    page.flush();
    page.act($ => $('#customized-tab button:contains(Edit)').trigger('click'));
    assert.deepEqual(page.$('#display-fields-all-tab-EditModalCustomizedColumns tbody tr input[type=checkbox]').map((i, c) => c.checked).get(), [true, false, false]);
    page.act($ => $('#display-fields-all-tab-EditModalCustomizedColumns tbody tr:contains(LogText) input[type=checkbox]').trigger('click'));
    page.act($ => $('#display-fields-selected-tab-EditModalCustomizedColumns tbody tr:contains(LogText) input[type=text]').val('Log text').trigger('input'));
    page.act($ => $('#EditModalCustomizedColumns button:contains(Confirm)').trigger('click'));
    assert.deepEqual(rows(page, '#customized-tab li'), ['Name Remove', 'LogText Log text Remove']);
    page.act($ => $('#customized-tab li:contains(Name) button:contains(Remove)').first().trigger('click'));
    page.act($ => { $('#customized-tab input[type=radio]').eq(1).trigger('click'); $('.footer button:contains(Save)').trigger('click'); });
    assert.deepEqual(saved.CustomizedColumns.map(c => [c.DisplayFieldId, c.Order, c.ArtifactRenaming]), [[2, 0, 'Log text']]);
    assert.equal(saved.ShowCustomizedColumns, 1);
});

test('a resource\'s linked article is shown when its row is clicked', () => {
    const page = open('resourceDetails', $httpBackend => {
        $httpBackend.whenGET('/Monitor/Article?articleId=4&monitorViewId=1&resourceId=5').respond('<h2>Order flow</h2>');
        $httpBackend.whenGET('/Monitor/Article?articleId=6&monitorViewId=1&resourceId=5').respond('<h2>Queue runbook</h2><p>Restart the queue.</p>');
        $httpBackend.whenGET(/^\/api\/Articles\/[46]\?/).respond(collection([{ CustomMetaDatas: [] }])); // the custom metadata card's
    });
    page.flush();
    assert.equal(page.text('#articleText h2'), 'Order flow');
    page.act($ => $('tr.item-link:contains(Queue runbook)').trigger('click'));
    assert.equal(page.text('#articleText h2'), 'Queue runbook');
    assert.ok(page.$('tr.item-link:contains(Queue runbook)').hasClass('bg-secondary'));
});

test('Generate with AI opens the assistant drawer and sends it the request for the resource\'s article', async () => {
    const sent = [];
    const page = open('resourceDetails', $httpBackend => {
        $httpBackend.whenGET(/^\/Monitor\/Article\?/).respond('<h2>Order flow</h2>');
        $httpBackend.whenGET(/^\/api\/Articles\/4\?/).respond(collection([{ CustomMetaDatas: [] }]));
    }, window => {
        window.signalR = { HubConnectionBuilder: function () {
            this.withUrl = () => this;
            this.withAutomaticReconnect = () => this;
            this.build = () => ({ start: () => Promise.resolve(), stream: (...args) => { sent.push(args); return { subscribe: s => { s.next('Written: Queue runbook.'); s.complete(); } }; } });
        } };
    });
    page.flush();
    page.act($ => $('[data-testid=resource-generate-ai-btn]').trigger('click'));
    await new Promise(resolve => setTimeout(resolve, 10));
    page.injector.get('$rootScope').$digest();
    assert.ok(!page.$('.assistant-drawer').hasClass('ng-hide'));
    assert.equal(sent[0][0], 'Chat');
    assert.match(sent[0][2], /^Write an Article for the Resource with id 5:/);
    assert.equal(page.$('.assistant-turn').last().text(), 'Written: Queue runbook.');
});
