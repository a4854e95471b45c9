// The administration, log and monitor pages' controls.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

const body = data => JSON.parse(data);

test('a role\'s permission tabs list its log and monitor views and C4 sets; Edit picks its log views, which Save stores', () => {
    let saved;
    const page = open('role', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Permissions: [{ ObjectType: 100, Permitted: true },
            { ObjectType: 110, ObjectId: 1, Permitted: true, Object: { Name: 'Orders' }, Permissions: [{ ObjectType: 1100, Permitted: false }] },
            { ObjectType: 210, ObjectId: 3, Permitted: true, Object: { Name: 'Queues' } }, { ObjectType: 560, ObjectId: 1, Permitted: true }] }]));
        $httpBackend.whenGET(/^\/api\/Policies\/GetByRoleId/).respond(collection([]));
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?/).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
        $httpBackend.whenGET(/^\/api\/LogViews\?/).respond(collection([{ LogViewId: 1, Name: 'Orders' }, { LogViewId: 2, Name: 'Invoices' }]));
        $httpBackend.whenPUT('/api/Roles/2').respond((method, url, data) => { saved = body(data); return [200, collection([saved])]; });
    });
    page.flush();
    page.act($ => { $('a[ng-click="logLoad()"]').trigger('click'); $('a[ng-click="monitorLoad()"]').trigger('click'); $('a[ng-click="c4Load()"]').trigger('click'); });
    assert.match(page.text('#permissions-log-tab tr[ng-repeat="item in $data"]'), /Orders/);
    assert.match(page.text('#permissions-monitor-tab tr[ng-repeat="item in $data"]'), /Queues/);
    assert.match(page.text('#c4TabContent tr[ng-repeat^="set in"]'), /Order platform Allow/);
    page.act($ => $('button[ng-click="openEditLogViews()"]').trigger('click'));
    const boxes = page.$('#EditLogViews input[type=checkbox][ng-model="view.checked"]');
    assert.deepEqual(boxes.map((i, box) => box.checked).get(), [true, false]);
    page.act($ => { boxes.eq(1).trigger('click'); $('#EditLogViews button:contains(Confirm)').trigger('click'); $('.footer button:contains(Save)').trigger('click'); });
    assert.deepEqual(saved.MessageViewIds, [1, 2, 3]);
});

test('an alarm plugin\'s tests send an Error and an OK alarm; its type sets its configuration; its notifications are listed', () => {
    const sent = [];
    const page = open('alarmPlugin', $httpBackend => {
        $httpBackend.whenGET('/api/Alarms/2').respond(collection([{ AlarmId: 2, Name: 'Mail the operators' }]));
        $httpBackend.whenGET('/api/Alarms/2/WithFields').respond(collection([{ Fields: [], Values: {} }]));
        $httpBackend.whenPOST('/api/Alarms/2/ExecuteTest').respond((method, url, data) => { sent.push(body(data).status); return [200, collection(['Sent'])]; });
        $httpBackend.whenGET('/api/Alarms/9a7c0000-0000-0000-0000-000000000001/GetDefaultConfiguration').respond(collection([{ plugin: { Assembly: { PluginGUID: '9a7c0000-0000-0000-0000-000000000001' } }, Settings: { To: 'ops@example.com' }, SettingsSchema: [] }]));
        $httpBackend.whenGET(/^\/api\/DistributedNotifications\/Search\?searchJson=.*AlarmIds%22:%5B2%5D/).respond(collection([{ LogDateTime: '2026-12-18T10:00:00+00:00', StatusCode: 2, LogText: 'Order queue in error' }]));
    });
    page.flush();
    page.act($ => { $('button[ng-click="alarmPluginExecuteAlarmTest()"]').trigger('click'); $('button[ng-click="alarmPluginRestoreAlarmTest()"]').trigger('click'); });
    assert.deepEqual(sent, [2, 0]);
    const scope = page.window.angular.element(page.$('#alarmPluginType')[0]).scope();
    page.act(() => { scope.container.alarmPluginType = { Assembly: { PluginGUID: '9a7c0000-0000-0000-0000-000000000001' } }; scope.onAlarmPluginTypeChange(); });
    assert.equal(scope.alarmPlugin.Settings.To, 'ops@example.com');
    page.act($ => $('a[ng-click="showDistributedNotificationsTable()"]').trigger('click'));
    assert.match(page.text('#notificationsTab_alarmPlugin tbody tr'), /Error Order queue in error/);
});

test('a log agent\'s BizTalk configuration is added with its defaults', () => {
    const page = open('logAgent', () => {});
    page.act($ => $('[ng-click="setBizTalkDefaults()"]').trigger('click'));
    assert.equal(page.$('input[ng-model="logAgent.BizTalkLogAgent.MgmtDatabaseName"]').val(), 'BizTalkMgmtDb');
    assert.equal(page.$('input[ng-model="logAgent.BizTalkLogAgent.MaxNumberOfEvents"]').val(), '5000');
});

test('a deleted log agent is restored, or hard deleted with the surviving transport contracts picked', () => {
    const calls = [];
    const page = open('logAgents', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/LogAgents\?/).respond(collection([{ LogAgentId: 4, Name: 'Old BizTalk', LogAgentValueId: 4, IsDeleted: true }]));
        $httpBackend.whenPUT('/api/LogAgents/4/Restore').respond(() => { calls.push('restore'); return [200, collection([])]; });
        $httpBackend.whenGET('/api/LogAgents/4/HardDeleteImpact').respond(collection([{ EndPoints: 3, TransportContractsSurviving: 2 }]));
        $httpBackend.whenGET('/api/LogAgents/4/HardDeleteLogViews').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/LogAgents\/4\/HardDeleteSurvivingTransportContracts/).respond(collection([{ TransportContractId: 7, Name: 'Orders in' }, { TransportContractId: 8, Name: 'Invoices out' }]));
        $httpBackend.whenPOST('/api/LogAgents/4/HardDelete').respond((method, url, data) => { calls.push(body(data)); return [200, collection([{ Completed: true, Refusals: [] }])]; });
    });
    page.flush();
    page.act($ => { $('a:contains(Restore)').first().trigger('click'); $('#ConfirmModalRestore button:contains(Yes)').trigger('click'); });
    page.act($ => $('[data-testid="logagent-harddelete-4"]').trigger('click'));
    assert.match(page.text('[data-testid="logagent-harddelete-name"]'), /Old BizTalk/);
    const selected = () => page.text('[data-testid="logagent-harddelete-selected-count"]');
    page.act($ => $('#logAgentHardDeleteTcAll').trigger('click'));
    assert.equal(selected(), '2');
    page.act($ => $('button:contains(Unselect all)').trigger('click'));
    assert.equal(selected(), '0');
    // "Remove all" replaces a selection made by hand.
    page.act($ => { $('#logAgentHardDeleteTc_8').trigger('click'); $('#logAgentHardDeleteAllSurvivors').trigger('click'); $('#logAgentHardDeleteAllSurvivors').trigger('click'); });
    assert.equal(selected(), '0');
    page.act($ => { $('#logAgentHardDeleteTc_7').trigger('click'); $('#logAgentHardDeleteAcknowledge').trigger('click'); $('[data-testid="logagent-harddelete-confirm"]').trigger('click'); });
    assert.deepEqual(calls, ['restore', { TransportContractIds: [7], AllSurvivingTransportContracts: false }]);
    assert.match(page.text('[data-testid="logagent-harddelete-result"]'), /permanently deleted/);
});

test('a resource\'s row opens with its log text and closes again', () => {
    const page = open('resources', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Resources\?/).respond(collection([{ ResourceId: 5, Name: 'ERP inbound queue', LogText: '12 messages waiting' }]));
    });
    page.flush();
    page.act($ => $('button[ng-click^="expandResource"]').trigger('click'));
    assert.equal(page.text('tr.resource-expanded'), '12 messages waiting');
    page.act($ => $('button[ng-click^="expandResource"]').trigger('click'));
    assert.equal(page.$('tr.resource-expanded').length, 0);
});

test('a stylesheet\'s edit modal previews the template, and Confirm puts the edited one into the stylesheet', () => {
    const previews = [];
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Order', TemplateType: 0, Template: '<xsl:stylesheet/>' }]));
        $httpBackend.whenPOST(/^\/Admin\/StylesheetPreviewXslt/).respond((method, url, data) => { previews.push(body(data)[0]); return [200, '<b>4711</b>']; });
    });
    page.flush();
    page.act($ => $('#EditStylesheetModal').modal('show'));
    assert.equal(page.$('#previewStylesheet').val(), '<xsl:stylesheet/>');
    assert.equal(page.$('#previewOutputModal').html(), '<b>4711</b>');
    page.act($ => { $('#XML-tab').trigger('click'); });
    assert.ok(page.$('#preview-stylesheet-tab').hasClass('d-none'));
    page.act($ => { $('#previewStylesheet').val('<xsl:stylesheet version="1.0"/>').trigger('input'); $('button:contains(Confirm and close)').trigger('click'); });
    assert.deepEqual(previews, ['<xsl:stylesheet/>', '<xsl:stylesheet version="1.0"/>']);
    assert.equal(page.window.angular.element(page.$('#EditStylesheetModal')[0]).scope().stylesheet.Template, '<xsl:stylesheet version="1.0"/>');
});

test('an event\'s page hands the event to the search field wizard', () => {
    const page = open('viewDetails', () => {});
    assert.equal(page.injector.get('eventToSearchFieldManager').event.eventId, '00000000-0000-0000-0000-000000000001');
});

test('a log view\'s and a monitor view\'s Delete remove the view the row picked, once confirmed', () => {
    for (const [name, route, id] of [['logViews', 'LogViews', 'LogViewId'], ['monitorViews', 'MonitorViews', 'MonitorViewId']]) {
        const deleted = [];
        const page = open(name, $httpBackend => {
            $httpBackend.whenGET(new RegExp(`^/localapi/${route}`)).respond(collection([{ [id]: 6, Name: 'Orders', Tags: [] }]));
            $httpBackend.whenDELETE(`/api/${route}/6`).respond(() => { deleted.push(6); return [200, collection([])]; });
        });
        page.flush();
        page.act($ => { $(`a[ng-click^="setSelected"]:contains(Delete)`).trigger('click'); $('#ConfirmModalDelete button:contains(Yes)').trigger('click'); });
        assert.deepEqual(deleted, [6], name);
    }
});

test('a log view\'s and a monitor view\'s Duplicate post the copy\'s name; a shipped stylesheet\'s clone is a new stylesheet', () => {
    for (const [name, list, route, id] of [['logViews', /^\/localapi\/LogViews/, 'LogViews', 'LogViewId'], ['adminLogViews', /^\/api\/LogViews\?/, 'LogViews', 'LogViewId'],
        ['adminMonitorViews', /^\/api\/MonitorViews\?/, 'MonitorViews', 'MonitorViewId']]) {
        const posted = [];
        const page = open(name, $httpBackend => {
            $httpBackend.whenGET(list).respond(collection([{ [id]: 6, Name: 'Orders', IsDeleted: false, Tags: [] }]));
            $httpBackend.whenGET(/^\/api\/UserNotifications\//).respond(collection([]));
            $httpBackend.whenPOST(`/api/${route}/6/Duplicate`).respond((method, url, data) => { posted.push(body(data)); return [200, collection([{ [id]: 7 }])]; });
        });
        page.flush();
        page.act($ => $('a.dropdown-item:contains(Duplicate)').first().trigger('click'));
        const duplicate = page.$('#DuplicateModal button:contains(Duplicate)');
        assert.ok(duplicate.prop('disabled'), name); // no name given yet
        page.act($ => $('#DuplicateModalName').val('Orders copy').trigger('input'));
        page.act(() => duplicate.trigger('click'));
        assert.deepEqual(posted, [{ Name: 'Orders copy' }], name);
    }
    const added = [];
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Order', IsSystem: true, TemplateType: 0, Template: '<xsl:stylesheet/>' }]));
        $httpBackend.whenPOST('/api/Stylesheets').respond((method, url, data) => { added.push(body(data)); return [200, collection([{ StylesheetId: 9 }])]; });
    });
    page.flush();
    page.act($ => $('[data-testid=stylesheet-clone-to-customize]').trigger('click'));
    page.act($ => $('#DuplicateModalName').val('My order').trigger('input'));
    page.act($ => $('#DuplicateModal button:contains(Duplicate)').trigger('click'));
    assert.deepEqual(added.map(s => [s.StylesheetId, s.Name, s.IsSystem, s.Template]), [[0, 'My order', false, '<xsl:stylesheet/>']]);
});

test('in Administration a log view is deleted and restored once confirmed', () => {
    const calls = [];
    const page = open('adminLogViews', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/LogViews\?/).respond(collection([{ LogViewId: 6, Name: 'Orders', IsDeleted: false, Tags: [] }, { LogViewId: 7, Name: 'Invoices', IsDeleted: true, Tags: [] }]));
        $httpBackend.whenDELETE('/api/LogViews/6').respond(() => { calls.push('delete 6'); return [200, collection([])]; });
        $httpBackend.whenPUT('/api/LogViews/7/Restore').respond(() => { calls.push('restore 7'); return [200, collection([])]; });
    });
    page.flush();
    assert.match(page.text('tbody'), /Orders.*Invoices/);
    page.act($ => { $('a:contains(Delete)').first().trigger('click'); $('#ConfirmModalDelete button:contains(Yes)').trigger('click'); });
    page.act($ => { $('a:contains(Restore)').eq(1).trigger('click'); $('#ConfirmModalRestore button:contains(Yes)').trigger('click'); });
    assert.deepEqual(calls, ['delete 6', 'restore 7']);
});

test('the log search\'s bulk delete removes the checked events once confirmed', () => {
    let removed;
    const page = open('logView', $httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch/).respond(rendered('flowSearch'));
        $httpBackend.whenPOST('/api/Message/Remove?logViewId=1').respond((method, url, data) => { removed = body(data); return [200, collection([])]; });
    });
    page.act(() => page.submit('#FlowSearchForm'));
    page.act($ => { $('input[ng-model="tableControl.items[0].checked"]').trigger('click'); $('#ConfirmModalBulkDelete button:contains(Yes)').trigger('click'); });
    assert.deepEqual(removed, [{ EventId: '00000000-0000-0000-0000-000000000001', LogDatabaseId: 1 }]);
});

test('a monitor view\'s display fields modal takes the default fields, and its All button shows the All tab', () => {
    const page = open('adminMonitorView', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1').respond(collection([{ MonitorViewId: 1, Name: 'Queues', Roles: [] }]));
        $httpBackend.whenGET('/api/DisplayFields/Default?viewType=128').respond(collection([{ DisplayFieldId: 1, Name: 'Status' }]));
        $httpBackend.whenGET(/.*/).respond(collection([])); // the page's other lists
    });
    page.flush();
    page.act($ => $('#EditModalCustomizedColumns button[ng-click="getDefault()"]').trigger('click'));
    const scope = page.window.angular.element(page.$('#EditModalCustomizedColumns')[0]).scope();
    assert.deepEqual(scope.manager.items.selected.map(f => f.Name), ['Status']);
    page.act($ => { $('a[href="#display-fields-selected-tab-EditModalCustomizedColumns"]').tab('show'); $('#EditModalCustomizedColumns button[ng-click^="tab("]').trigger('click'); });
    assert.ok(page.$('#display-fields-all-tab-EditModalCustomizedColumns').hasClass('active'));
});
