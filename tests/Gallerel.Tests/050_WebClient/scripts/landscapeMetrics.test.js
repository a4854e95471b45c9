const test = require('node:test');
const assert = require('node:assert');
const { collection, landscape } = require('./page');

// A landscape status modal's row lists the resource's metrics in its first monitor view, and a
// metric's click shows the agent's answer in the Metrics modal.
test('a landscape status modal row\'s Action menu lists the resource\'s metrics, and a metric opens the Metrics modal with its answer', () => {
    const executed = [];
    const page = landscape('integrationLandscape', $httpBackend => {
        $httpBackend.whenGET('/api/Resources/StatusByServiceIds?ids=71,72,73').respond(collection([{ 71: 0, 72: 2 }]));
        $httpBackend.whenGET(/\/api\/(Services|Contracts)\/RelatedInOtherIntegrations/).respond(collection([false]));
        $httpBackend.whenGET('/api/Services/72').respond(collection([{ ServiceId: 72, Resources: [
            { ResourceId: 5, Name: 'ERP inbound queue', MonitorAgent: { MonitorAgentId: 4, Name: 'MSMQ agent', IsSupportingMetrics: true }, Category: { Name: 'Queue' } }] }]));
        $httpBackend.whenGET('/api/Resources/5/Actions').respond(collection([]));
        $httpBackend.whenGET('/api/Resources/5/MonitorViewsWithPermissions').respond(collection([{ MonitorViews: [{ MonitorViewId: 3, Name: 'Queues' }], PermissionMetrics: true }]));
        $httpBackend.whenGET('/api/Resources/5/Metrics?monitorViewId=3').respond(collection([{ Name: 'Metrics_Get_Message_Count', DisplayName: 'Message count', Method: 'GET' }]));
        $httpBackend.whenPOST('/api/Resources/5/ExecuteAction?monitorViewId=3').respond((method, url, data) => {
            executed.push(JSON.parse(data));
            return [200, { Collection: { Items: [{ Data: { Count: 12 } }], Template: { data: ['{{#items}}<p class="answer">{{data.Count}} messages</p>{{/items}}'] } } }];
        });
    });
    page.flush();
    page.act($ => $('.landscape-status').eq(2).click());
    page.act($ => $('#landscapeStatusModal tbody tr .dropdown-toggle:contains(Action)').trigger('click'));
    const metric = page.$('#landscapeStatusModal tbody tr a:contains(Message count)');
    assert.ok(metric.length === 1 && !metric.closest('.ng-hide').length);
    page.act(() => metric.trigger('click'));
    assert.deepEqual(executed, [{ Name: 'Metrics_Get_Message_Count', Method: 'GET', Query: 'resourceName=ERP%20inbound%20queue&categoryName=Queue&applicationName=', Body: null }]);
    const modal = page.$('.modal[data-manager="metricsManager"]');
    assert.ok(modal.hasClass('show'));
    assert.match(page.text(modal.find('.modal-title')), /Metrics for 'ERP inbound queue'/);
    assert.equal(page.text(modal.find('.answer')), '12 messages');
});
