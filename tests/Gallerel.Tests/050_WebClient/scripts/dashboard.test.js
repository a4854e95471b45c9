const test = require('node:test');
const assert = require('node:assert');
const { open, collection, answered } = require('./page');

test('the dashboard shows its widgets with the counts the Web API gave', () => {
    const page = open('dashboard', $httpBackend => {
        $httpBackend.whenGET(/^\/localapi\/MonitorViews\?/).respond(collection([{ MonitorViewId: 1, StatusCode: 0 }, { MonitorViewId: 2, StatusCode: 2 }, { MonitorViewId: 3, StatusCode: 0 }]));
        $httpBackend.whenGET(/^\/localapi\/LogViews\?/).respond(collection([{ LogViewId: 1 }], 7));
        $httpBackend.whenGET('/Widget/GetTopXLogAuditsByLevel?level=-1&top=10').respond(answered('auditLogs.json'));
    });
    page.flush();
    assert.match(page.text('#DashboardMonitorViewsWidget'), /OK: 2.*Error: 1 3 Monitor Views/);
    assert.match(page.text('.dashboard'), /7 Log Views/);
    assert.match(page.text('.dashboard'), /tester\s*Saved System 3/);
});
