const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

const rows = (page, repeat) => page.$(`tr[ng-repeat^="${repeat} in $data"]`).map((i, tr) => page.$(tr).text().replace(/\s+/g, ' ').trim()).get();
const confirm = (page, row, action, modal) => page.act($ => { $(row).find(`a:contains(${action})`).trigger('click'); $(`#${modal} button:contains(Yes)`).trigger('click'); });

test('a role is loaded with its Windows users; its name is saved, and it is deleted once confirmed', () => {
    const calls = [];
    const page = open('role', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Description: 'Run the queues', Permissions: [{ ObjectType: 100, Permitted: true }], Users: [{ UserId: 1, Name: 'CORP\\ann' }] }]));
        $httpBackend.whenPUT('/api/Roles/2').respond((method, url, data) => { calls.push(`PUT ${url} ${JSON.parse(data).Name} ${JSON.parse(data).Permissions.length}`); return [200, collection([JSON.parse(data)])]; });
        $httpBackend.whenDELETE('/api/Roles/2').respond((method, url) => { calls.push(`DELETE ${url}`); return [200, collection([])]; });
        $httpBackend.whenGET(/^\/api\/Roles\/2\/IsNameAvailable\?name=Queue(\+|%20)operators$/).respond(collection([true]));
    });
    page.flush();
    assert.equal(page.$('input[ng-model="role.Name"]').val(), 'Operators');
    assert.equal(page.text('.card:has(> .card-header:contains(Users)) li'), 'CORP\\ann');
    page.act($ => $('input[ng-model="role.Name"]').val('Queue operators').trigger('input'));
    page.act($ => $('.footer button:contains(Save)').trigger('click'));
    page.act($ => { $('.footer button:contains(Delete)').trigger('click'); $('#ConfirmModalDelete button:contains(Yes)').trigger('click'); });
    assert.deepEqual(calls, ['PUT /api/Roles/2 Queue operators 1', 'DELETE /api/Roles/2']);
    assert.ok(!page.$('.footer button:contains(Restore)').hasClass('ng-hide'));
});

test('policies are listed, and one is deleted once its confirm modal is answered', () => {
    const removed = [];
    const page = open('policies', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Policies\?/).respond(collection([{ PolicyId: 7, Name: 'Operations staff', Description: 'Claims of the operators' }]));
        $httpBackend.whenDELETE('/api/Policies/7').respond((method, url) => { removed.push(url); return [200, collection([])]; });
    });
    page.flush();
    assert.match(rows(page, 'policy')[0], /^Operations staff .*Claims of the operators/);
    confirm(page, 'tr[ng-repeat^="policy in"]', 'Delete', 'ConfirmModalDelete');
    assert.deepEqual(removed, ['/api/Policies/7']);
});

test('a time interval is loaded; a quantity taken by another is refused, a free one is saved', () => {
    const saved = [];
    const page = open('timeInterval', $httpBackend => {
        $httpBackend.whenGET('/api/TimeIntervals/3').respond(collection([{ TimeIntervalId: 3, Quantity: 15, Unit: 1, Description: 'Quarter' }]));
        $httpBackend.whenGET(/^\/api\/TimeIntervals\/3\/IsAvailable\?/).respond((method, url) => [200, collection([!/quantity=30/.test(url)])]);
        $httpBackend.whenPUT('/api/TimeIntervals/3').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    }, window => window.eval(rendered('timeInterval').match(/var timeIntervalModel = [^\n]*\n[^\n]*/)[0]));
    page.flush();
    const save = page.$('button[ng-click="save()"]');
    assert.equal(page.$('input[ng-model="timeInterval.Quantity"]').val(), '15');
    assert.equal(page.$('select[ng-model="timeInterval.Unit"] option:selected').text(), 'Minutes');
    assert.ok(save.prop('disabled'));
    page.act($ => $('input[ng-model="timeInterval.Quantity"]').val('30').trigger('input'));
    assert.match(page.text('[ng-show="inUse"]'), /30 Minutes exists already/);
    page.act(() => save.trigger('click'));
    page.act($ => $('input[ng-model="timeInterval.Quantity"]').val('20').trigger('input'));
    assert.ok(page.$('[ng-show="inUse"]').hasClass('ng-hide'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(saved.map(t => [t.TimeIntervalId, t.Quantity, t.Unit]), [[3, 20, 1]]);
});

test('search fields are listed, one without expressions marked, filtered by a row\'s tag, and one restored once confirmed', () => {
    const calls = [];
    const page = open('searchFields', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/SearchFields\?/).respond((method, url) => { calls.push(url); return [200, collection([{ SearchFieldId: 4, Name: 'Order number', IsDeleted: true, SearchFieldDataType: { Name: 'Text' }, SearchFieldExpressions: [], Tags: [{ TagId: 9, Name: 'orders' }] }])]; });
        $httpBackend.whenPUT('/api/SearchFields/4/Restore').respond((method, url) => { calls.push(`PUT ${url}`); return [200, collection([])]; });
    });
    page.flush();
    assert.match(rows(page, 'searchField')[0], /Order number .*orders .*Text/);
    assert.equal(page.$('tr[ng-repeat^="searchField in"] [ng-bind-html] i[title*="no expressions"]').length, 1);
    page.act($ => $('tr[ng-repeat^="searchField in"] button:contains(orders)').trigger('click'));
    confirm(page, 'tr[ng-repeat^="searchField in"]', 'Restore', 'ConfirmModalRestore');
    assert.deepEqual(calls.slice(1).map(c => c.replace(/\?.*tagIds=(\d+).*/, ' tags $1')), ['/api/SearchFields tags 9', 'PUT /api/SearchFields/4/Restore', '/api/SearchFields tags 9']);
});

test('monitor views in Administration are listed with their user-notification badges, and one is deleted once confirmed', () => {
    const removed = [];
    const page = open('adminMonitorViews', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/MonitorViews\?/).respond(collection([{ MonitorViewId: 1, Name: 'Queues', StatusCode: 2 }, { MonitorViewId: 2, Name: 'Files', StatusCode: 0 }]));
        $httpBackend.whenGET('/api/UserNotifications/GetByMonitorViews?ids=1,2').respond(collection([{ UserNotificationId: 5, Title: 'Upgrade tonight', MonitorViews: [{ MonitorViewId: 1 }] }]));
        $httpBackend.whenDELETE('/api/MonitorViews/2').respond((method, url) => { removed.push(url); return [200, collection([])]; });
    });
    page.flush();
    const [queues, files] = rows(page, 'monitorView');
    assert.match(queues, /^Queues .*Upgrade tonight/);
    assert.doesNotMatch(files, /Upgrade tonight/);
    confirm(page, page.$('tr[ng-repeat^="monitorView in"]').eq(1), 'Delete', 'ConfirmModalDelete');
    assert.deepEqual(removed, ['/api/MonitorViews/2']);
});

test('the log database update guide stops the services, and builds the SqlPackage command for each database older than the dacpac', () => {
    const puts = [];
    const maintenance = { LoggingService: false, MonitoringService: false };
    const page = open('logDatabasesUpdateGuide', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Status\/Service\/\w+\/Information$/).respond((method, url) => [200, collection([{ IsAlive: true, Artifact: { Name: url.split('/')[4] } }])]);
        $httpBackend.whenGET(/^\/api\/Status\/Service\/\w+\/Maintenance$/).respond((method, url) => [200, collection([maintenance[url.split('/')[4]]])]);
        $httpBackend.whenPUT(/^\/api\/Status\/Service\/\w+\/Maintenance\?enableMaintenance=true$/).respond((method, url) => { puts.push(url); maintenance[url.split('/')[4]] = true; return [200, collection([true])]; });
        $httpBackend.whenGET('/api/LogDatabases/GetDacPacFileVersion').respond(collection([{ Major: 5, Minor: 2, Build: 0, Revision: -1 }]));
        $httpBackend.whenGET(/^\/api\/LogDatabases\?/).respond(collection([
            { LogDatabaseId: 1, IsActive: true, Server: 'SQL01', Database: 'GallerelLog', DatabaseProperties: [{ Key: 'Version', Value: '5.2.0' }] },
            { LogDatabaseId: 2, IsActive: false, Server: 'SQL01', Database: 'GallerelLog2025', DatabaseProperties: [{ Key: 'Version', Value: '5.1.3' }] },
            { LogDatabaseId: 3, IsActive: false, Server: 'SQL01', Database: 'GallerelLog2026', DatabaseProperties: [{ Key: 'Version', Value: '5.2.0' }] }]));
    });
    page.flush();
    assert.match(page.text('#collapse_Step1 .d-inline-block'), /LoggingService - Running .*MonitoringService - Running/);
    assert.ok(page.$('#collapse_Step1 .card-footer button').prop('disabled'));
    page.act($ => $('#collapse_Step1 button:contains(Stop)').trigger('click'));
    assert.deepEqual(puts.map(p => p.split('/')[4]), ['LoggingService', 'MonitoringService']);
    assert.match(page.text('#collapse_Step1 .d-inline-block'), /LoggingService - Stopped .*MonitoringService - Stopped/);
    assert.ok(!page.$('#collapse_Step1 .card-footer button').prop('disabled'));
    page.act($ => $('input[ng-model="settings.dacpacPath"]').val('C:\\Gallerel\\LoggingService').trigger('input'));
    assert.match(page.text('#collapse_Step3'), /Active database does not require updates \(version 5\.2\.0\)/);
    assert.match(page.text('#collapse_Step3'), /Archive Databases \(1 of 2 to update\)/);
    assert.equal(page.text('samp[ng-bind-html="archivedLogDatabasesCommandHtml"]'), 'SqlPackage.exe /Action:Publish /SourceFile:"C:\\Gallerel\\LoggingService\\Gallerel.LogDatabase.dacpac" /TargetServerName:"SQL01" /TargetDatabaseName:"GallerelLog2025" /SourceEncryptConnection:False /SourceTrustServerCertificate:False /TargetEncryptConnection:False /TargetTrustServerCertificate:False');
});

test('the article editor loads an article, and Save (off until something changed) puts the changed article', () => {
    const saved = [];
    const page = open('articleEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', Content: '# Orders', ContentType: 0 }]));
        $httpBackend.whenPUT('/api/Articles/4').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([])); // the custom metadata editor's
    });
    page.flush();
    const save = page.$('button[ng-click="save()"]').first();
    assert.equal(page.$('input[ng-model="article.Title"]').val(), 'Order flow');
    assert.ok(save.prop('disabled'));
    page.act($ => $('input[ng-model="article.Title"]').val('Order flow, 2027').trigger('input'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(saved.map(a => [a.ArticleId, a.Title, a.Slug]), [[4, 'Order flow, 2027', 'order-flow']]);
});
