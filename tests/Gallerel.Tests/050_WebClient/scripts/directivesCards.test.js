// The directives the built pages use, and the related-item cards' Edit.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// A card by its title (its header's text but the Edit button), and the items it lists.
const card = (page, title) => page.$('.card-header').filter((i, header) => header.textContent.replace(/Edit\s*$/, '').trim() === title).parent();
const cardItems = (page, title) => card(page, title).find('li').map((i, li) => li.textContent.trim()).get().join(', ');
const recorder = list => (method, url, data) => { list.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; };

test('a role\'s Name is refused past 256 characters and when another role has it (the form says so, Save sends nothing), and saved when free', () => {
    const saved = [];
    const page = open('role', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Permissions: [], Users: [] }]));
        $httpBackend.whenGET(/^\/api\/Roles\/2\/IsNameAvailable\?name=Auditors$/).respond(collection([false]));
        $httpBackend.whenGET(/^\/api\/Roles\/2\/IsNameAvailable\?name=Queue(\+|%20)operators$/).respond(collection([true]));
        $httpBackend.whenPUT('/api/Roles/2').respond(recorder(saved));
    });
    page.flush();
    const name = page.$('#Name'), save = () => page.act($ => $('.footer button:contains(Save)').trigger('click'));
    const shown = text => !page.$(`.invalid-feedback:contains(${text})`).hasClass('ng-hide');

    page.act(() => name.val('x'.repeat(257)).trigger('input'));
    assert.ok(shown('Name length must be between 1 and 256 characters'));
    save();
    page.act(() => name.val('Auditors').trigger('input'));
    assert.ok(!shown('Name length must be between 1 and 256 characters'));
    assert.ok(shown('This is already in use'));
    save();
    assert.equal(saved.length, 0);

    page.act(() => name.val('Queue operators').trigger('input'));
    assert.ok(!shown('This is already in use'));
    save();
    assert.deepEqual(saved.map(role => role.Name), ['Queue operators']);
});

test('a user\'s e-mail address without a domain is refused with its message, and one with it is saved', () => {
    const saved = [];
    const page = open('user', $httpBackend => {
        $httpBackend.whenGET('/api/Users/1').respond(collection([{ UserId: 1, Name: 'CORP\\ann', DomainUserName: 'CORP\\ann', Roles: [{ RoleId: 2, Name: 'Operators' }] }]));
        $httpBackend.whenPUT('/api/Users/1').respond(recorder(saved));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    const mail = page.$('#MailAddress'), message = page.$('.invalid-feedback:contains(Enter a correct e-mail address)');
    page.act(() => { mail.val('ann@').trigger('input'); page.$('.footer button:contains(Save)').trigger('click'); });
    assert.ok(!message.hasClass('ng-hide'));
    assert.equal(saved.length, 0);
    page.act(() => { mail.val('ann@corp.example').trigger('input'); page.$('.footer button:contains(Save)').trigger('click'); });
    assert.ok(message.hasClass('ng-hide'));
    assert.deepEqual(saved.map(user => user.MailAddress), ['ann@corp.example']);
});

test('a list\'s sort badge sorts it by its field, ascending then descending', () => {
    const asked = [];
    const page = open('messageTypes', $httpBackend => $httpBackend.whenGET(/.*/).respond((method, url) => { asked.push(url); return [200, collection([])]; }));
    page.flush();
    const badge = page.$('n-sort[n-sort-by="DaysToKeepEvents"]');
    page.act(() => badge.trigger('click'));
    assert.ok(badge.find('.fa-sort-up').length);
    page.act(() => badge.trigger('click'));
    assert.ok(badge.find('.fa-sort-down').length);
    assert.deepEqual(asked.filter(url => /^\/api\/MessageTypes\?/.test(url)).map(url => new URL(url, 'http://localhost').searchParams.get('orderBy')).filter(Boolean),
        ['DaysToKeepEvents', '-DaysToKeepEvents']);
});

test('a service\'s Resources card Edit picks resources in its modal; they show on the card and are saved with the service, a Close keeps them as they were', () => {
    const saved = [];
    const page = open('serviceEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Services/1').respond(collection([{ ServiceId: 1, Name: 'Order intake', Resources: [] }]));
        $httpBackend.whenGET(/^\/api\/Resources\?/).respond(collection([{ ResourceId: 7, Name: 'Orders queue' }, { ResourceId: 8, Name: 'Orders folder' }]));
        $httpBackend.whenPUT('/api/Services/1').respond(recorder(saved));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    page.act($ => $('.card-header:contains(Resources) button:contains(Edit)').trigger('click'));
    assert.ok(page.$('#EditModalResources').hasClass('show'));
    page.act($ => $('#ResourcesTableChecked_1_EditModalResources').trigger('click'));
    page.act($ => $('#EditModalResources button:contains(Confirm)').trigger('click'));
    assert.equal(cardItems(page, 'Resources'), 'Orders folder');

    page.act($ => $('.card-header:contains(Resources) button:contains(Edit)').trigger('click'));
    page.act($ => $('#ResourcesTableChecked_0_EditModalResources').trigger('click'));
    page.act($ => $('#EditModalResources button:contains(Close)').trigger('click'));
    assert.equal(cardItems(page, 'Resources'), 'Orders folder');

    page.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(saved.map(service => service.Resources.map(resource => resource.ResourceId)), [[8]]);
});

test('an alarm plugin\'s Monitor Views card Edit picks monitor views, saved with the plugin', () => {
    const saved = [];
    const page = open('alarmPlugin', $httpBackend => {
        $httpBackend.whenGET('/api/Alarms/2').respond(collection([{ AlarmId: 2, Name: 'Mail the operators', MonitorViews: [{ MonitorViewId: 1, Name: 'Queues' }] }]));
        $httpBackend.whenGET(/^\/api\/MonitorViews\?/).respond(collection([{ MonitorViewId: 1, Name: 'Queues' }, { MonitorViewId: 3, Name: 'Files' }]));
        $httpBackend.whenPUT('/api/Alarms/2').respond(recorder(saved));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    assert.equal(cardItems(page, 'Monitor Views'), 'Queues');
    page.act($ => $('.card-header:contains(Monitor Views) button:contains(Edit)').trigger('click'));
    page.act($ => $('#EditMonitorViews_3').trigger('click'));
    page.act($ => $('#EditMonitorViews button:contains(Confirm)').trigger('click'));
    assert.equal(cardItems(page, 'Monitor Views'), 'Queues, Files');
    page.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(saved.map(plugin => plugin.MonitorViews.map(view => view.Name)), [['Queues', 'Files']]);
});

test('a monitor view\'s Integrations card Edit picks integrations in the integrations picker, saved with the monitor view', () => {
    const saved = [];
    const page = open('adminMonitorView', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1').respond(collection([{ MonitorViewId: 1, Name: 'Queues', Roles: [{ RoleId: 2, Name: 'Operators' }], Integrations: [], Alarms: [] }]));
        $httpBackend.whenGET(/^\/api\/Integrations\?/).respond(collection([{ IntegrationId: 5, Name: 'Order flow' }]));
        $httpBackend.whenPUT('/api/MonitorViews/1').respond(recorder(saved));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    page.act($ => $('.card-header:contains(Integrations) button:contains(Edit)').trigger('click'));
    page.act($ => $('#EditModalIntegrations_0').trigger('click'));
    page.act($ => $('#EditModalIntegrations button:contains(Confirm)').trigger('click'));
    assert.equal(cardItems(page, 'Integrations'), 'Order flow');
    page.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(saved.map(view => view.Integrations.map(integration => integration.IntegrationId)), [[5]]);
});

test('a service\'s Transport Contracts card Edit adds a transport contract with an end point, saved with the service', () => {
    const saved = [];
    const page = open('serviceEditModify', $httpBackend => {
        $httpBackend.whenGET('/api/Services/1').respond(collection([{ ServiceId: 1, Name: 'Order intake', TransportContracts: [] }]));
        $httpBackend.whenGET(/^\/api\/EndPoints\?/).respond(collection([{ EndPointId: 4, Name: 'Orders queue' }]));
        $httpBackend.whenPUT('/api/Services/1').respond(recorder(saved));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    page.act($ => $('.card-header:contains(Transport Contracts) button:contains(Edit)').trigger('click'));
    page.act($ => $('#EditModalTransportContracts button:contains(Add a Transport Contract)').trigger('click'));
    page.act($ => $('#EditModalTransportContracts [data-testid=transport-contract-name]').val('Orders over queue').trigger('input'));
    page.act($ => $('#EditModalTransportContracts select:first').val($('#EditModalTransportContracts select:first option:contains(Orders queue)').val()).trigger('change'));
    page.act($ => $('#EditModalTransportContracts button:contains(Confirm)').trigger('click'));
    assert.equal(cardItems(page, 'Transport Contracts'), 'Orders over queue');
    page.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(saved.map(service => service.TransportContracts.map(c => [c.Name, c.EndPoints.map(e => e.EndPointId)])), [[['Orders over queue', [4]]]]);
});

test('a log agent\'s status code without its status is not taken (the modal says so); with it, the card shows it', () => {
    const page = open('logAgent', $httpBackend => $httpBackend.whenGET(/.*/).respond(collection([])));
    page.flush();
    page.act($ => $('.card-header:contains(Log Status Codes) button:contains(Edit)').trigger('click'));
    page.act($ => $('#LogStatusCodesModal button:contains(Add a Log Status Code)').trigger('click'));
    page.act($ => $('#LogStatusCodesModal tbody input').eq(1).val('Delivered').trigger('input'));
    page.act($ => $('#LogStatusCodesModal button:contains(Confirm)').trigger('click'));
    assert.ok(!page.$('#LogStatusCodesModal .invalid-feedback').hasClass('ng-hide'));
    assert.equal(cardItems(page, 'Log Status Codes'), '');
    page.act($ => $('#LogStatusCodesModal tbody input').eq(0).val('200').trigger('input'));
    page.act($ => $('#LogStatusCodesModal button:contains(Confirm)').trigger('click'));
    assert.equal(cardItems(page, 'Log Status Codes'), '200 Delivered');
});

test('a stylesheet\'s Message Types card Edit picks a message type, saved with the stylesheet beside its message types by name', () => {
    const saved = [];
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Order as HTML', Template: '<xsl:stylesheet/>', TemplateType: 0,
            MessageTypes: [{ StylesheetId: 3, MessageTypeName: 'Legacy order' }] }]));
        $httpBackend.whenGET(/^\/api\/MessageTypes\?/).respond(collection([{ MessageTypeId: 6, Name: 'Order/1.0' }]));
        $httpBackend.whenPUT('/api/Stylesheets/3').respond(recorder(saved));
    });
    page.flush();
    assert.equal(cardItems(page, 'Message Types'), '');
    page.act(() => card(page, 'Message Types').find('button:contains(Edit)').trigger('click'));
    page.act($ => $('#EditModalMessageTypes_0').trigger('click'));
    page.act($ => $('#EditModalMessageTypes button:contains(Confirm)').trigger('click'));
    assert.equal(cardItems(page, 'Message Types'), 'Order/1.0');
    page.act($ => $('button[ng-click="save()"]').first().trigger('click'));
    assert.deepEqual(saved.map(s => s.MessageTypes.map(m => [m.MessageTypeId, m.MessageTypeName])), [[[6, 'Order/1.0'], [undefined, 'Legacy order']]]);
});
