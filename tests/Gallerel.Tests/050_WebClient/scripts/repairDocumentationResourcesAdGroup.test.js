// Repair and Resubmit and View Raw Message (the raw message editor), the documentation card, a
// monitor view's Resources tab and a Windows AD group's page.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

const editorIn = (page, modal) => page.$(modal + ' .CodeMirror')[0].CodeMirror;

test('Repair and Resubmit loads the message into the editor and posts it edited to its File destination; without a Filename it posts nothing', () => {
    const posted = [];
    const page = open('repairViewDetails', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/LogEvents\/Encoding\?/).respond(collection([{ MessageEncodingType: 1, Source: 1 }]));
        $httpBackend.whenGET(/^\/Message\/View\?.*messageEncodingType=1.*raw=true/).respond('<Order>4711</Order>');
        $httpBackend.whenPOST('/api/Message/Destinations?logViewId=1').respond(collection([{ DestinationType: 0, File: { Filename: 'order.xml', Path: 'C:\\out' } }]));
        $httpBackend.whenGET('/api/Message/GetResendWebhookSettings').respond(collection([{ EditableURI: true, Webhooks: [] }]));
        $httpBackend.whenPOST('/api/Message/Repair?logViewId=1').respond((method, url, data) => { posted.push(JSON.parse(data)); return [200, collection([{ StatusOk: true }])]; });
    });
    page.act($ => $('button[ng-click^="openRepairMessage"]').trigger('click'));
    assert.ok(page.$('#RepairMessageModal').hasClass('show'));
    const editor = editorIn(page, '#RepairMessageModal');
    assert.equal(editor.getValue(), '<Order>4711</Order>');
    assert.equal(page.$('#RepairMessageModalFileFilename').val(), 'order.xml');

    page.act($ => { editor.setValue('<Order>4712</Order>'); $('#RepairMessageModalFileFilename').val('').trigger('input'); });
    page.act($ => $('#RepairMessageModal button:contains(Send and close)').trigger('click'));
    assert.equal(posted.length, 0);
    assert.match(page.text('#RepairMessageModal .api-message'), /Filename is required/);

    page.act($ => $('#RepairMessageModalFileFilename').val('order-4712.xml').trigger('input'));
    page.act($ => $('#RepairMessageModal button:contains(Send and close)').trigger('click'));
    assert.deepEqual(posted, [{ EventId: '00000000-0000-0000-0000-000000000001', LogDatabaseId: 1, DestinationType: 0,
        File: { BodyText: '<Order>4712</Order>', Edited: true, MessageEncoding: null, SourceMessageEncoding: 1, Filename: 'order-4712.xml', Path: 'C:\\out', Overwrite: false } }]);
});

test('a found event\'s View message body shows its body in the raw message editor, read-only', () => {
    const page = open('rawLogView', $httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('rawFlowSearch'));
        $httpBackend.whenGET(/^\/Message\/View\?bodyId=0&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1&logViewId=1&messageId=00000000-0000-0000-0000-000000000009&raw=true$/).respond('<Order>4711</Order>');
    });
    page.act($ => { $('input[type=datetime-local]').first().val('2026-12-18T09:00').trigger('input'); page.submit('#FlowSearchForm'); });
    page.act($ => $('#FlowSearchResult a:contains(View message body)').first().trigger('click'));
    assert.ok(page.$('#ViewRawMessageModal').hasClass('show'));
    const editor = editorIn(page, '#ViewRawMessageModal');
    assert.equal(editor.getValue(), '<Order>4711</Order>');
    assert.equal(editor.getOption('readOnly'), true);
});

test('the documentation card lists the Articles linked to a service, links one picked and unlinks one; an end point\'s read-only card only lists them', () => {
    const calls = [];
    let links = [{ RepositoryEntityInArticleId: 31, ArticleId: 4, ArticleTitle: 'Order flow' }];
    const page = open('allRightsServiceEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=2').respond(() => [200, collection(links)]);
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=0&/).respond(collection([{ ArticleId: 4, Title: 'Order flow' }, { ArticleId: 6, Title: 'Order intake runbook' }]));
        $httpBackend.whenPOST('/api/Articles/6/Links').respond((method, url, data) => {
            calls.push(method + ' ' + url + ' ' + data);
            links = links.concat({ RepositoryEntityInArticleId: 32, ArticleId: 6, ArticleTitle: 'Order intake runbook' });
            return [201, collection([])];
        });
        $httpBackend.whenDELETE('/api/Articles/4/Links/31').respond((method, url) => { calls.push(method + ' ' + url); links = links.filter(l => l.ArticleId !== 4); return [200, '']; });
        $httpBackend.whenGET(/./).respond(collection([]));
    });
    page.flush();
    const card = '.card[ng-controller=documentationCardController]';
    assert.equal(page.text(card + ' li[ng-repeat] a'), 'Order flow');
    page.act($ => $(card + ' button:contains(Link)').first().trigger('click'));
    assert.ok(page.$('#DocumentationCardArticlePicker').hasClass('show'));
    page.act($ => $('#DocumentationCardArticlePicker tr:contains(Order intake runbook) button[ng-click^=useArticle]').trigger('click'));
    page.act($ => $(card + ' li:contains(Order flow) button:contains(Unlink)').trigger('click'));
    assert.deepEqual(calls, ['POST /api/Articles/6/Links {"EntityType":2,"EntityId":1}', 'DELETE /api/Articles/4/Links/31']);
    assert.equal(page.text(card + ' li[ng-repeat] a'), 'Order intake runbook');

    const endPoint = open('docsEndPoint', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=6').respond(collection([{ RepositoryEntityInArticleId: 40, ArticleId: 7, ArticleTitle: 'Orders queue' }]));
        $httpBackend.whenGET(/./).respond(collection([]));
    });
    endPoint.flush();
    assert.equal(endPoint.text(card + ' li[ng-repeat] a'), 'Orders queue');
    assert.equal(endPoint.$(card + ' button').length, 0);
});

test('a monitor view\'s Resources tab lists the resources it holds, filtered by name, and excludes one; its included resources card picks one, saved with the view', () => {
    const asked = [], posted = [], saved = [];
    const page = open('adminMonitorView', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1').respond(collection([{ MonitorViewId: 1, Name: 'Queues', Roles: [{ RoleId: 2, Name: 'Operators' }], Resources: [{ ResourceId: 5, Name: 'ERP inbound queue' }] }]));
        $httpBackend.whenGET(/^\/api\/MonitorViews\/1\/Resources\?/).respond((method, url) => {
            const filter = new URL(url, 'http://localhost').searchParams.get('filter');
            asked.push(filter);
            const resources = [{ ResourceId: 5, Name: 'ERP inbound queue' }, { ResourceId: 6, Name: 'Invoices out' }].filter(r => !filter || r.Name.includes(filter));
            return [200, collection(resources)];
        });
        $httpBackend.whenPOST('/api/MonitorViews/1/ExcludeResource').respond((method, url, data) => { posted.push(JSON.parse(data)); return [200, collection(['Deleted'])]; });
        $httpBackend.whenGET(/^\/api\/Resources\?/).respond(collection([{ ResourceId: 6, Name: 'Invoices out' }]));
        $httpBackend.whenPUT('/api/MonitorViews/1').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
        $httpBackend.whenGET(/./).respond(collection([]));
    });
    page.flush();
    assert.match(page.text('a[href="#monitor-tab"]'), /^Resources \(2\s*\)/);
    assert.equal(page.$('#monitor-tab tr[ng-repeat^="resource in $data"]').length, 2);
    assert.match(page.text('#monitor-tab .card:has(.card-header:contains(Resources included))'), /ERP inbound queue/);

    page.act($ => $('#monitor-tab input[ng-model="filters.filter"]').val('Invoices').trigger('input'));
    assert.equal(asked[asked.length - 1], 'Invoices');
    assert.equal(page.$('#monitor-tab tr[ng-repeat^="resource in $data"]').length, 1);
    assert.match(page.text('a[href="#monitor-tab"]'), /^Resources \(2\s*\)/);

    page.act($ => $('#monitor-tab input[ng-model="filters.filter"]').val('').trigger('input'));
    page.act($ => $('#monitor-tab tr:contains(ERP inbound queue) .exclude-btn').trigger('click'));
    assert.deepEqual(posted, [{ ResourceId: 5 }]);
    assert.doesNotMatch(page.text('#monitor-tab .card:has(.card-header:contains(Resources included))'), /ERP inbound queue/);

    page.act($ => $('#monitor-tab .card-header:contains(Resources included) button:contains(Edit)').trigger('click'));
    page.act($ => $('#EditModal_ResourcesInMonitorViews_0').trigger('click'));
    page.act($ => $('#EditModal_ResourcesInMonitorViews button:contains(Confirm)').trigger('click'));
    assert.match(page.text('#monitor-tab .card:has(.card-header:contains(Resources included))'), /Invoices out/);
    page.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(saved.map(view => view.Resources.map(r => r.ResourceId)), [[6]]);
});

test('a Windows AD group is loaded and saved as DOMAIN\\Group; a name without its domain is not saved', () => {
    const saved = [];
    const page = open('activeDirectoryGroup', $httpBackend => {
        $httpBackend.whenGET('/api/ActiveDirectoryGroups/3').respond(collection([{ ActiveDirectoryGroupId: 3, Domain: 'CORP', Name: 'Operators', DomainGroupName: 'CORP\\Operators', Description: '' }]));
        $httpBackend.whenGET(/^\/api\/ActiveDirectoryGroups\/3\/IsNameAvailable\?/).respond(collection([true]));
        $httpBackend.whenPUT('/api/ActiveDirectoryGroups/3').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    assert.equal(page.$('#DomainGroupName').val(), 'CORP\\Operators');
    const save = page.$('button:contains(Save)');
    page.act($ => { $('#DomainGroupName').val('Ops').trigger('input'); save.trigger('click'); });
    assert.equal(saved.length, 0);
    page.act($ => { $('#DomainGroupName').val('CORP\\Ops').trigger('input'); $('#Description').val('The operators').trigger('input'); });
    page.act(() => save.trigger('click'));
    assert.deepEqual(saved.map(g => [g.DomainGroupName, g.Domain, g.Name, g.Description]), [['CORP\\Ops', 'CORP', 'Ops', 'The operators']]);
});
