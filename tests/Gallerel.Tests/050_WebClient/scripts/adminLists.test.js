const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

const rows = (page, repeat) => page.$(`tr[ng-repeat^="${repeat} in $data"]`).map((i, tr) => page.$(tr).text().replace(/\s+/g, ' ').trim()).get();

test('the alarm plugin, application, category and stylesheet lists show the items the Web API gave', () => {
    const plugins = open('alarmPlugins', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Alarms\?/).respond(collection([{ AlarmId: 1, Name: 'Mail', Assembly: { Type: 'E-mail' } }, { AlarmId: 2, Name: 'Teams', Assembly: { Type: 'Webhook' } }]));
        $httpBackend.whenGET('/api/Alarms/GetMonitorViewsByAlarmIds?alarmIds=1,2').respond(collection([{ Key: 1, Value: [{ MonitorViewId: 4, Name: 'Queues' }] }]));
    });
    plugins.flush();
    const [mail, teams] = rows(plugins, 'alarmPlugin');
    assert.match(mail, /^Mail .*E-mail .*Queues/);
    assert.match(teams, /^Teams .*Webhook/);
    assert.doesNotMatch(teams, /Queues/);

    for (const [page, route, repeat, item, shown] of [['applications', 'Applications', 'application', { ApplicationId: 3, Name: 'ERP', MonitorAgent: { Name: 'BizTalk agent' } }, /^ERP .*BizTalk agent/],
        ['categories', 'Categories', 'category', { CategoryId: 5, Name: 'Queues', MonitorAgent: { Name: 'MQ agent' } }, /^Queues .*MQ agent/],
        ['stylesheets', 'Stylesheets', 'stylesheet', { StylesheetId: 6, Name: 'Order as HTML', Description: 'Shows an order' }, /^Order as HTML .*Shows an order/]]) {
        const list = open(page, $httpBackend => $httpBackend.whenGET(new RegExp(`^/api/${route}\\?`)).respond(collection([item])));
        list.flush();
        assert.match(rows(list, repeat)[0], shown);
    }
});

test('time intervals are listed with their unit\'s name, and one is deleted once its confirm modal is answered', () => {
    const removed = [];
    let listed = 0;
    const page = open('timeIntervals', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/TimeIntervals\?/).respond(() => [200, collection(listed++ ? [] : [{ TimeIntervalId: 5, Quantity: 15, Unit: 1, IsDeleted: false }])]);
        $httpBackend.whenDELETE(/^\/api\/TimeIntervals\//).respond((method, url) => { removed.push(url); return [200, collection([])]; });
    }, window => window.eval(rendered('timeIntervals').match(/var timeUnits = [^\n]*/)[0]));
    page.flush();
    assert.match(rows(page, 'timeInterval')[0], /^15 .*Minutes/);
    page.act($ => { $('a:contains(Delete)').trigger('click'); $('#ConfirmModalDelete button:contains(Yes)').trigger('click'); });
    assert.deepEqual(removed, ['/api/TimeIntervals/5']);
    assert.equal(page.text('table tbody'), '');
});

test('user notifications show their activity; one gets an hour more and another is turned off, each once confirmed', () => {
    const puts = [];
    const hour = 3600000, now = Date.now();
    const page = open('userNotifications', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/UserNotifications\?/).respond(collection([
            { UserNotificationId: 3, Title: 'Upgrade tonight', StartDate: new Date(now - hour).toISOString(), EndDate: new Date(now + hour).toISOString() },
            { UserNotificationId: 4, Title: 'Old news', StartDate: new Date(now - 3 * hour).toISOString(), EndDate: new Date(now - 2 * hour).toISOString() }]));
        $httpBackend.whenPUT(/^\/api\/UserNotifications\//).respond((method, url, data) => { puts.push([url, data && JSON.parse(data)]); return [200, collection([])]; });
    });
    page.flush();
    const [upgrade, old] = rows(page, 'userNotification');
    assert.match(upgrade, /^Upgrade tonight .*active/);
    assert.match(old, /^Old news .*passed/);
    const row = page.$('tr[ng-repeat^="userNotification in"]').eq(0);
    page.act(() => { row.find('a:contains(Add one hour)').trigger('click'); });
    assert.equal(puts.length, 0);
    page.act($ => $('#ConfirmModalAddOneHourUserNotification button:contains(Yes)').trigger('click'));
    page.act(() => { row.find('a:contains(Deactivate)').trigger('click'); });
    page.act($ => $('#ConfirmModalTurnOffUserNotification button:contains(Yes)').trigger('click'));
    assert.deepEqual(puts.map(p => p[0]), ['/api/UserNotifications/3', '/api/UserNotifications/Deactivate/3']);
    assert.equal(new Date(puts[0][1].EndDate).getTime(), now + 2 * hour);
});

test('the alarm queue shows the retries against the Web API\'s limit; a counter is reset and the queue purged', () => {
    const calls = [];
    const page = open('alarmQueues', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Alarms\/SearchAlarmQueue\?/).respond(collection([{ AlarmQueueId: 9, AlarmId: 1, AlarmName: 'Mail', Retries: 3, Data: 'x'.repeat(3000) }]), { 'X-Alarm-Queue-Max-Retries': '3', 'X-Unfiltered-Number-Of-Items': '1' });
        $httpBackend.whenPUT(/^\/api\/Alarms\//).respond((method, url) => { calls.push(method + ' ' + url); return [200, collection([])]; });
        $httpBackend.whenDELETE(/^\/api\/Alarms\//).respond((method, url) => { calls.push(method + ' ' + url); return [200, collection([])]; });
    });
    page.flush();
    assert.match(rows(page, 'item')[0], /^Mail .*3 \/ 3 No longer retried .*2 kb/);
    page.act($ => { $('a:contains(Reset retry counter)').trigger('click'); $('#ConfirmModalResetRetries button:contains(Yes)').trigger('click'); });
    page.act($ => $('#ConfirmModalPurge button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls, ['PUT /api/Alarms/ResetAlarmQueueRetries/9', 'DELETE /api/Alarms/PurgeAlarmQueue']);
});

test('resources are listed, and a resource\'s Monitor Views menu lists the views that hold it', () => {
    const page = open('resources', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Resources\?/).respond(collection([{ ResourceId: 7, Name: 'orders.in', MonitorAgent: { Name: 'MQ agent' }, Category: { Name: 'Queues' }, Application: { Name: 'ERP' } }]));
        $httpBackend.whenGET('/api/Resources/7/MonitorViews').respond(collection([{ MonitorViewId: 4, Name: 'Order queues' }]));
    });
    page.flush();
    assert.match(rows(page, 'resource')[0], /orders\.in .*MQ agent Queues ERP/);
    page.act($ => $('[ng-click^="toggleMonitorViewsList"]').trigger('click'));
    assert.equal(page.text('a[ng-repeat^="monitorView in monitorViewsList"]'), 'Order queues');
});
