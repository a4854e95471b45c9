// A monitor view's Sync of one agent, a message type's Reset of its max body sizes, the CSV
// export's page number.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

test('a monitor view\'s Sync menu syncs the one monitoring agent chosen', () => {
    const synced = [];
    const view = open('monitorView', $httpBackend => {
        $httpBackend.whenGET('/localapi/MonitorViews/1/Resources?filter=&numberOfItems=1000&page=1').respond(collection([{ ResourceId: 5, Name: 'ERP inbound queue', StatusCode: 0 }]));
        $httpBackend.whenGET('/localapi/MonitorViews/1/MonitorAgents?numberOfItems=1000&page=1').respond(collection([{ MonitorAgentId: 3, Name: 'MSMQ agent' }, { MonitorAgentId: 4, Name: 'File agent' }]));
        $httpBackend.whenPOST(/^\/api\/MonitorAgents\/\d+\/Sync$/).respond((method, url) => { synced.push(url); return [200, collection([true])]; });
    });
    view.flush();
    view.act($ => $('button[title="Sync selected Monitoring Agent now"]').trigger('click'));
    view.act($ => $('.dropdown-item:contains(File agent)').trigger('click'));
    assert.deepEqual(synced, ['/api/MonitorAgents/4/Sync']);
});

test('a message type\'s Reset of its max body sizes saves it with the reset asked for and shows the sizes answered', () => {
    const puts = [];
    const page = open('allRightsMessageTypes', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/MessageTypes\?/).respond(collection([{ MessageTypeId: 4, Name: 'Order' }]));
        $httpBackend.whenGET('/api/MessageTypes/4').respond(collection([{ MessageTypeId: 4, Name: 'Order', MaxSeenSize: 2048, MaxSeenRecentSize: 1024 }]));
        $httpBackend.whenGET(/^\/api\/MessageTypes\/4\/LogPoints\?/).respond(collection([]));
        $httpBackend.whenPUT('/api/MessageTypes/4').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([{ MessageTypeId: 4, Name: 'Order', MaxSeenSize: 0, MaxSeenRecentSize: 1024 }])]; });
    });
    page.flush();
    page.act(() => page.injector.get('EntityViewModalService').modal.open(page.window.MapTypeEnum.MessageType, 4, 'Order'));
    const statistics = page.$('#EntityViewModal [ng-controller="messageTypeStatisticsController"]').scope();
    page.act(() => statistics.resetMaxSeenSize());
    assert.deepEqual([puts[0].ResetMaxSeenSize, puts[0].ResetMaxSeenRecentSize, statistics.messageType.MaxSeenSize], [true, undefined, 0]);
    page.act(() => statistics.resetMaxSeenRecentSize());
    assert.deepEqual([puts[1].ResetMaxSeenSize, puts[1].ResetMaxSeenRecentSize], [undefined, true]);
});

test('a log search\'s Export to CSV is no link for a page number the search does not export', () => {
    const search = open('logView', $httpBackend => $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('flowSearch')));
    search.act(() => search.submit('#FlowSearchForm'));
    search.act($ => $('#FlowSearchResult button:contains(Export to CSV)').trigger('click'));
    const exports = pages => {
        search.act($ => $('#PrintSettingsModalPages').val(pages).trigger('input'));
        const link = search.$('#PrintSettingsModal a:contains(Export)');
        return [link.attr('href') !== undefined, link.hasClass('disabled')];
    };
    assert.deepEqual(['-5', '', '0', '-1'].map(exports), [[false, true], [false, true], [false, true], [true, false]]);
});
