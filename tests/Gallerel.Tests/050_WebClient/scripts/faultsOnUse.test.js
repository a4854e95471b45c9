// Faults seen on use (a confirm at load, controls under a backdrop or another modal, menus that never open,
// a button always disabled, a type never picked, answers to earlier keystrokes).
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, answered, styled, over } = require('./page');

test('a service\'s edit page opens without asking to change its Direction or System, and saves a new Name', () => {
    const puts = [];
    const edit = open('allRightsServiceEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Services/1').respond(collection([{ ServiceId: 1, Name: 'Order intake', Direction: 1, System: { SystemId: 2, Name: 'ERP' }, ServiceRelationsInbound: [{ ServiceId: 3 }] }]));
        $httpBackend.whenGET(/^\/api\/Systems\?/).respond(collection([{ SystemId: 2, Name: 'ERP', Description: 'Books orders' }, { SystemId: 7, Name: 'Webshop' }]));
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=2').respond(collection([])); // the documentation card
        $httpBackend.whenPUT('/api/Services/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    edit.flush();
    assert.ok(!edit.$('#ConfirmModalChangeDirection').hasClass('show'));
    assert.ok(!edit.$('#ConfirmModalChangeSystem').hasClass('show'));
    edit.act($ => $('#ServiceName').val('Order intake 2').trigger('input'));
    edit.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual([puts.length, puts[0].Name, puts[0].Direction, puts[0].ServiceRelationsInbound], [1, 'Order intake 2', 1, [{ ServiceId: 3 }]]);
});

test('the component type form lies over its backdrop, and under the icon picker it opens', () => {
    const page = open('componentTypesAllRights', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4ComponentTypes\?/).respond(collection([]));
        $httpBackend.whenGET('/Admin/ComponentTypeEditForm').respond(answered.text('componentTypeEditForm.html'));
        $httpBackend.whenGET('/api/icons/custom').respond(collection([]));
    });
    page.flush();
    styled(page);
    page.act($ => $('button:contains(New Type)').trigger('click'));
    assert.ok(over(page, page.$('.component-type-edit-overlay')[0], page.$('.component-type-backdrop')[0]));
    page.act($ => $('#chooseIconButton').trigger('click'));
    assert.ok(over(page, page.$('#IconPickerComponentType')[0], page.$('.component-type-edit-overlay')[0]));
});

test('the C4 diagrams table shows each diagram\'s level, from its DiagramType', () => {
    const page = open('c4SetAllRights', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?/).respond(collection([{ C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order containers', DiagramType: 2, DiagramState: 1 }]));
        $httpBackend.whenGET(/^\/api\//).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
    });
    page.flush();
    const level = page.$('tr[ng-repeat^="diagram in $data"] td span.badge').filter((i, b) => /\(L\d\)/.test(b.textContent));
    assert.equal(level.text().trim(), 'Container (L2)');
    assert.ok(level.attr('class').split(' ').some(c => /^badge-/.test(c)));
    assert.equal(level.find('i').length, 1);
});

test('a map node\'s submenus open while the mouse is over their entry', () => {
    const map = open('mapEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Maps/1').respond(collection([{ MapId: 1, Name: 'Order landscape', SelectedMapTypes: [2, 3], SelectedRelations: [], FilterGroups: [] }]));
        $httpBackend.whenGET('/api/Maps/GetMapStructure').respond(collection([{ AllRelations: [{ Item1: 2, Item2: 3 }], DefaultRelations: [], DefaultMapTypes: [2, 3] }]));
        $httpBackend.whenGET('/api/Maps/GetMapifyFields').respond(collection([]));
        $httpBackend.whenPOST('/api/Maps/SearchMapRelations').respond(collection([{ MapObjects: [{ Id: 2, Type: 2, Name: 'ERP' }], MapRelations: [] }]));
    });
    map.flush();
    // The mouse over an element: the styles bundle's :hover rules applied to it.
    const css = answered.text('gallerelstyle.css').split('}').filter(rule => rule.includes(':hover')).map(rule => rule.replace(/:hover/g, '.mouse-over') + '}').join('\n');
    map.window.document.head.insertAdjacentHTML('beforeend', '<style>' + answered.text('gallerelstyle.css') + css + '</style>');
    map.act($ => $('.map-node[data-key="2_2"]').trigger('contextmenu'));
    const submenus = map.$('.map-context-dropdown .dropdown-submenu'), display = e => map.window.getComputedStyle(e).display;
    assert.equal(submenus.length, 2);
    submenus.each((i, entry) => {
        const menu = map.$(entry).children('.dropdown-menu')[0];
        assert.equal(display(menu), 'none');
        entry.classList.add('mouse-over');
        assert.equal(display(menu), 'block');
        entry.classList.remove('mouse-over');
    });
});

test('an image\'s rename confirm and a message type\'s retention confirm lie over the modal that opened them', () => {
    const images = open('images', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/SharedAssets\?/).respond([{ SharedAssetId: 1, Name: 'order-flow', Title: 'Order flow', ContentType: 'image/png', Tags: [] }], { 'X-Total-Count': '1' });
        $httpBackend.whenGET(/^\/api\/Tags\/Search/).respond(collection([]));
    });
    images.flush();
    styled(images);
    images.act(() => images.$('.image-card:first [data-testid="image-card-edit-btn"]').trigger('click'));
    images.act($ => $('#editName').val('order-flow-2').trigger('input'));
    images.act($ => $('#editImageModal button:contains(Save)').trigger('click'));
    assert.ok(images.$('#ConfirmModalRenameImage').hasClass('show'));
    assert.ok(over(images, images.$('#ConfirmModalRenameImage')[0], images.$('#editImageModal')[0]));

    const types = open('allRightsMessageTypes', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/MessageTypes\?/).respond(collection([{ MessageTypeId: 4, Name: 'Order', IsDeleted: false, DaysToKeepEvents: 30, DaysToKeepContext: 30, DaysToKeepBodies: null }]));
    });
    types.flush();
    styled(types);
    types.act($ => $('tr[ng-repeat^="messageType in $data"] a.dropdown-item:contains(Edit Retention)').first().trigger('click'));
    types.act($ => $('#retentionModal input[name=DaysToKeepEvents]').val('10').trigger('input'));
    types.act($ => $('#retentionModal .modal-footer button:contains(Save)').trigger('click'));
    assert.ok(types.$('#ConfirmModalConfigureRetention').hasClass('show'));
    assert.ok(over(types, types.$('#ConfirmModalConfigureRetention')[0], types.$('#retentionModal')[0]));
});

test('Documentation Health\'s Reload is enabled once the findings are loaded, and disabled while they load again', () => {
    const page = open('allRightsDocumentationHealth', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/DocumentationHealth').respond(collection([{ Rule: 4, ArticleId: 4, Title: 'Order flow', DocumentType: 0, Detail: 'Stale' }]));
        $httpBackend.whenGET(/^\/api\/Articles\?/).respond(collection([]));
    });
    page.flush();
    const reload = page.$('button:contains(Reload)');
    assert.ok(!reload.prop('disabled'));
    reload.trigger('click');
    assert.ok(reload.prop('disabled'));
    page.flush();
    assert.ok(!reload.prop('disabled'));
});

test('a new alarm plugin gets a type, with that type\'s configuration, and is tested and saved with it', () => {
    const posts = [];
    const page = open('alarmPluginAdd', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Alarms\?/).respond(collection([{ AlarmId: 1, Name: 'E-mail', IsDefault: true, Assembly: { PluginGUID: 'a1' } }, { AlarmId: 2, Name: 'Teams', IsDefault: true, Assembly: { PluginGUID: 'b2' } }]));
        $httpBackend.whenGET('/api/Alarms/a1/GetDefaultConfiguration').respond(collection([{ plugin: { Assembly: { PluginGUID: 'a1', Name: 'Mail' } }, Settings: { Server: 'smtp' }, SettingsSchema: [] }]));
        $httpBackend.whenPOST(/^\/api\/Alarms/).respond((method, url, data) => { posts.push([url, JSON.parse(data)]); return [200, collection(['sent'])]; });
    });
    page.flush();
    assert.ok(!page.$('a[href="#configuration-tab"]').hasClass('ng-hide'));
    assert.ok(!page.$('#configuration-tab .card-body').hasClass('ng-hide'));
    assert.equal(page.text('#alarmPluginType .ui-select-match-text'), 'E-mail');
    page.act($ => $('button:contains(Execute Alarm test)').trigger('click'));
    page.act($ => $('#general-tab input[ng-model="alarmPlugin.Name"]').val('Mail the night shift').trigger('input'));
    page.act($ => $('.footer button:contains(Save), .footer button:contains(Create)').first().trigger('click'));
    assert.deepEqual(posts.map(p => [p[0], (p[1].alarm || p[1]).Assembly.PluginGUID]), [['/api/Alarms/0/ExecuteTest', 'a1'], ['/api/Alarms', 'a1']]);
});

test('a typed search keeps the answer to its latest request: the route picker\'s routes and the wizard\'s pattern preview', () => {
    const route = (id, name) => ({ Id: id, SubscriberName: name, SubscriberKind: 'SendPort', SubscriberApplicationName: 'Orders', Sources: [], PublishedBy: [], ActivatingReceiveShapes: [], AlsoIn: [] });
    const routes = (...items) => ({ Total: items.length, Skip: 0, Take: 50, Items: items, Applications: [], EntryPoints: [], SubscriberTypes: [], Adapters: [], MessageTypes: [], Properties: [], Statuses: [], IntegrationKeys: [] });
    const page = open('bizTalkIntegrationEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=3').respond(collection([])); // the documentation card
        $httpBackend.whenGET('/api/Integrations/1').respond(collection([{ IntegrationId: 1, Name: 'Order flow' }]));
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=Integration').respond(collection([{ ArticleId: 12, EntityId: 1 }]));
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/select').respond([{ ArticleId: 12, LogAgentValueId: 5, Title: 'INT0042: Orders', Routes: [] }]);
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond((method, url) => {
            const term = new URL(url, 'http://localhost').searchParams.get('term');
            return [200, term === 'ORD-001' ? routes(route('sp:1', 'SP_ORD-001')) : routes(route('sp:1', 'SP_ORD-001'), route('sp:2', 'SP_ORD-002'))];
        });
    });
    page.flush();
    page.act($ => $('[data-testid="integration-edit-biztalk-routes"]').trigger('click'));
    const picker = page.$('#BizTalkRoutePickerModal'), rows = () => picker.find('tr[data-testid="biztalk-route-row"]').map((i, r) => page.$(r).text().match(/SP_ORD-\d+/)[0]).get();
    picker.find('input[type=search]').val('ORD-0').trigger('input');
    picker.find('input[type=search]').val('ORD-001').trigger('input');
    page.$httpBackend.flush(1, 1); // the answer to ORD-001 first,
    page.$httpBackend.flush(1); // then the one to ORD-0
    assert.deepEqual(rows(), ['SP_ORD-001']);

    const sets = open('bizTalkC4DiagramSets', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/(C4DiagramSets|Roles|Integrations)\?/).respond(collection([]));
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\/suggestions/).respond((method, url) =>
            [200, { PatternInvalid: false, Suggestions: /ORD-001/.test(decodeURIComponent(url)) ? [{ Key: 'ORD-001' }] : [{ Key: 'ORD-001' }, { Key: 'ORD-002' }] }]);
    });
    sets.flush();
    const wizard = sets.window.angular.element(sets.$('#BizTalkC4WizardModal [ng-model="articles.integrationKeyPattern"]')[0]).scope();
    wizard.selectedEnvironment = { LogAgentValueId: 5 };
    for (const pattern of ['ORD-0', 'ORD-001']) sets.$('#BizTalkC4WizardModal [ng-model="articles.integrationKeyPattern"]').val(pattern).trigger('input');
    sets.$httpBackend.flush(1, 1);
    sets.$httpBackend.flush(1);
    assert.deepEqual(wizard.articles.patternPreview.Suggestions.map(s => s.Key), ['ORD-001']);
});
