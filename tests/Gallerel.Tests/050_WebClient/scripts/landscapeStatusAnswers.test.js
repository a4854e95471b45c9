const test = require('node:test');
const assert = require('node:assert');
const { collection, landscape, styled, over } = require('./page');

// Service 72's status modal on integration 7's landscape with the resources of the given ids (answer: their calls), each row's
// Action menu opened.
function statusModal(ids, answer) {
    const page = landscape('integrationLandscape', $httpBackend => {
        $httpBackend.whenGET('/api/Resources/StatusByServiceIds?ids=71,72,73').respond(collection([{ 71: 0, 72: 2 }]));
        $httpBackend.whenGET(/\/api\/(Services|Contracts)\/RelatedInOtherIntegrations/).respond(collection([false]));
        $httpBackend.whenGET('/api/Services/72').respond(collection([{ ServiceId: 72, Resources: ids.map(id =>
            ({ ResourceId: id, Name: 'Queue ' + id, MonitorAgent: { MonitorAgentId: 4, Name: 'MSMQ agent', IsSupportingMetrics: true }, Category: { Name: 'Queue' } })) }]));
        answer($httpBackend);
    });
    page.flush();
    page.act($ => $('.landscape-status').eq(2).click());
    page.act($ => $('#landscapeStatusModal tbody tr .dropdown-toggle:contains(Action)').trigger('click'));
    return page;
}

// Resource 5 in monitor view 3 with one action and one metric.
function open() {
    const posted = [];
    const page = statusModal([5], $httpBackend => {
        $httpBackend.whenGET('/api/Resources/5/Actions').respond(collection([{ Name: 'Purge', DisplayName: 'Purge queue', Method: 'POST' }]));
        $httpBackend.whenGET('/api/Resources/5/MonitorViewsWithPermissions').respond(collection([{ MonitorViews: [{ MonitorViewId: 3, Name: 'Queues' }], PermissionActions: true, PermissionMetrics: true }]));
        $httpBackend.whenGET('/api/Resources/5/Metrics?monitorViewId=3').respond(collection([{ Name: 'Metrics_Get_Message_Count', DisplayName: 'Message count', Method: 'GET' }]));
        $httpBackend.whenPOST('/api/Resources/5/ExecuteAction?monitorViewId=3').respond((method, url, data) => {
            posted.push(JSON.parse(data).Name);
            return [200, { Collection: { Items: [{ Data: { Count: 12 } }], Template: { data: ['{{#items}}<p class="answer">{{data.Count}} messages</p>{{/items}}'] } } }];
        });
    });
    page.posted = posted;
    return page;
}

test("a status modal row's remote action runs in the monitor view its metrics were loaded in", () => {
    const page = open();
    page.act($ => $('#landscapeStatusModal tbody tr a:contains(Purge queue)').trigger('click'));
    assert.deepEqual(page.posted, ['Purge']);
    assert.equal(page.text('#landscapeStatusModal_RemoteAction .answer'), '12 messages');
});

test("a metric's answer opens the status modal's own Metrics modal over it, and closing both leaves no backdrop", () => {
    const page = open();
    page.act($ => $('#landscapeStatusModal tbody tr a:contains(Message count)').trigger('click'));
    assert.deepEqual(page.$('.modal.show').map((i, e) => e.id).get(), ['landscapeStatusModal_ResourceMetrics', 'landscapeStatusModal']);
    styled(page);
    assert.ok(over(page, page.$('#landscapeStatusModal_ResourceMetrics')[0], page.$('#landscapeStatusModal')[0]));
    page.act($ => $('#landscapeStatusModal_ResourceMetrics .modal-footer [data-dismiss="modal"]').trigger('click'));
    page.act($ => $('#landscapeStatusModal [data-dismiss="modal"]').first().trigger('click'));
    assert.deepEqual([page.$('.modal.show').length, page.$('.modal-backdrop').length], [0, 0]);
});

// A row offers CONTROL CENTER and METRICS as 069's MonitorViewsWithPermissions permits them: resource 5's view
// permits both, resource 6's metrics only, and resource 8 is in no monitor view (069 answers every permission false).
test("a status modal row offers its remote actions only where the resource's monitor views permit them", () => {
    const page = statusModal([5, 6, 8], $httpBackend => {
        $httpBackend.whenGET(/\/api\/Resources\/\d+\/Actions/).respond(collection([{ Name: 'Purge', DisplayName: 'Purge queue', Method: 'POST' }]));
        $httpBackend.whenGET(/\/api\/Resources\/\d+\/Metrics/).respond(collection([{ Name: 'Metrics_Get_Message_Count', DisplayName: 'Message count', Method: 'GET' }]));
        for (const [id, views, actions, metrics] of [[5, [{ MonitorViewId: 3 }], true, true], [6, [{ MonitorViewId: 4 }], false, true], [8, [], false, false]])
            $httpBackend.whenGET('/api/Resources/' + id + '/MonitorViewsWithPermissions').respond(collection([{ MonitorViews: views, PermissionActions: actions, PermissionMetrics: metrics }]));
    });
    const offered = page.$('#landscapeStatusModal tbody tr').map((i, row) => [[page.text(row).match(/Queue \d/)[0],
        ...['Purge queue', 'Message count'].map(name => !page.$(row).find('a:contains(' + name + ')').closest('.ng-hide').length)]]).get();
    assert.deepEqual(offered, [['Queue 5', true, true], ['Queue 6', false, true], ['Queue 8', false, false]]);
});

// Resource 5 is in monitor views 3 and 9, which permit its history and articles; 069 refuses resource 6's views
// (401, its MonitorViewService's plain text) and fails on resource 8's.
test("a status modal row lists the resource's monitor views and its history and articles, or says why it cannot", () => {
    const page = statusModal([5, 6, 8], $httpBackend => {
        $httpBackend.whenGET(/\/api\/Resources\/\d+\/(Actions|Metrics)/).respond(collection([]));
        $httpBackend.whenGET('/api/Resources/5/MonitorViewsWithPermissions').respond(collection([{ MonitorViews: [{ MonitorViewId: 3, Name: 'Queues' }, { MonitorViewId: 9, Name: 'ERP' }],
            PermissionHistoricalEvents: true, PermissionArticles: true }]));
        $httpBackend.whenGET('/api/Resources/6/MonitorViewsWithPermissions').respond(401, 'You are not authorized to use this Monitor View');
        $httpBackend.whenGET('/api/Resources/8/MonitorViewsWithPermissions').respond(500, '');
    });
    const shown = page.$('#landscapeStatusModal tbody tr').map((i, row) => [page.$(row).find('.dropdown-menu .dropdown-item')
        .filter((j, item) => !page.$(item).closest('.ng-hide').length && !/Admin/.test(item.getAttribute('href')))
        .map((j, item) => page.text(item).replace(/;.*/, '') + (item.getAttribute('href') ? ' ' + item.getAttribute('href') : '')).get()]).get();
    assert.deepEqual(shown, [
        ['Queues /Monitor/MonitorView/3', 'ERP /Monitor/MonitorView/9', 'View Resource History /Monitor/ResourceHistoryDetails/5?monitorViewId=3', 'Articles /Monitor/ResourceDetails/5?monitorViewId=3'],
        ['Permission denied'], ['An error occurred']]);
});
