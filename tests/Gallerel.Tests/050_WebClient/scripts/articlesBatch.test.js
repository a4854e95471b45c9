const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The Articles list's Regenerate from BizTalk, Edit selection, Apply Document Profile and Find &
// Replace; an Article's linked-item cards; a set's tags and route picker; the Roles list's row actions.
const entry = (page, label) => page.$('[data-testid="with-selected-action"]').filter((i, b) => page.$(b).text().trim().startsWith(label));
const checkAll = page => page.act($ => $('#multiCheckAll').trigger('click'));
const recorder = calls => (method, url, data) => { calls.push([method, url, data && JSON.parse(data)]); return [200, collection([])]; };
const articles = [{ ArticleId: 4, Title: 'Order flow', GenerationSource: 'BizTalk', GenerationKey: 'gen:biztalk:Orders:integration:INT0042', IsDeleted: false },
    { ArticleId: 5, Title: 'Shipped guide', IsShipped: true, IsDeleted: false }, { ArticleId: 6, Title: 'Invoice', GenerationSource: 'BizTalk', GenerationKey: 'gen:biztalk:Orders:block:rp', IsDeleted: false }];
const list = answer => open('allRightsArticles', $httpBackend => {
    answer($httpBackend);
    $httpBackend.whenGET(/^\/api\/Articles\?/).respond(collection(articles));
    $httpBackend.whenGET(/^\/api\/Articles\/Revisions\/Counts/).respond(collection([]));
});
const route = (id, name) => ({ Id: id, SubscriberName: name, SubscriberKind: 'SendPort', SubscriberApplicationName: 'Orders', IntegrationKey: 'INT0042', Status: 'Started', Sources: [], PublishedBy: [], ActivatingReceiveShapes: [], AlsoIn: [] });
const routes = { Total: 3, Skip: 0, Take: 50, Items: [route('sp:SP_Orders', 'SP_Orders'), route('sp:SP_Audit', 'SP_Audit'), route('sp:SP_Erp', 'SP_Erp')], Applications: [], EntryPoints: [],
    SubscriberTypes: [], Adapters: [], MessageTypes: [], Properties: [], Statuses: [], IntegrationKeys: [] };
const check = (page, name) => page.act(() => page.$(`#BizTalkRoutePickerModal tr[data-testid="biztalk-route-row"]:contains(${name}) input`).trigger('click'));

test('the Articles list regenerates the checked BizTalk documents once confirmed and names the one refused', () => {
    const posts = [];
    const page = list($httpBackend => $httpBackend.whenPOST('/api/C4/BizTalk/articles/refresh').respond((method, url, data) => {
        posts.push(JSON.parse(data));
        return [200, { Runs: [], Refused: [{ Title: 'Invoice', Reason: 'Its Log Agent is gone.' }] }];
    }));
    page.flush();
    assert.ok(entry(page, 'Regenerate from BizTalk').hasClass('ng-hide')); // nothing checked
    checkAll(page);
    page.act(() => entry(page, 'Regenerate from BizTalk (2)').trigger('click'));
    page.act($ => $('#ConfirmModalBulkRegenerate button:contains(Yes)').trigger('click'));
    assert.deepEqual(posts, [{ ArticleIds: [4, 6], Options: null, BizTalkMonitorAgentId: null }]);
    assert.match(page.text('body'), /Not refreshed: Invoice: Its Log Agent is gone\./);
});

test('an Integration Article\'s Edit selection on the Articles list opens the route picker on its routes and saves those ticked', () => {
    const puts = [];
    const page = list($httpBackend => {
        $httpBackend.whenGET('/api/C4/BizTalk/articles/4/selection').respond({ ArticleId: 4, LogAgentValueId: 5, Title: 'Order flow', SelectionTitle: 'Order flow',
            Routes: [{ Id: 'sp:SP_Orders', SubscriberName: 'SP_Orders' }, { Id: 'sp:SP_Audit', SubscriberName: 'SP_Audit' }] });
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond(routes);
        $httpBackend.whenPUT('/api/C4/BizTalk/articles/4/selection').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, { Runs: [], Refused: [] }]; });
    });
    page.flush();
    assert.ok(page.$('[data-testid="article-row-biztalk-edit-selection-6"]').hasClass('ng-hide')); // a Building Block, not an Integration Article
    page.act($ => $('[data-testid="article-row-biztalk-edit-selection-4"]').trigger('click'));
    check(page, 'SP_Audit');
    check(page, 'SP_Erp');
    page.act($ => $('[data-testid="biztalk-route-picker-confirm"]').trigger('click'));
    assert.deepEqual(puts, [{ RouteIds: ['sp:SP_Orders', 'sp:SP_Erp'], IntegrationKeyPattern: null }]);
});

test('Apply Document Profile applies the profile picked to the checked documents, a shipped one kept out, and lists each one\'s result', () => {
    const calls = [];
    const page = list($httpBackend => {
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=3/).respond(collection([{ ArticleId: 9, Title: 'Runbook' }]));
        $httpBackend.whenPOST('/api/Articles/Bulk/ApplyDocumentProfile').respond((method, url, data) => {
            calls.push(JSON.parse(data));
            return [200, collection([{ ArticleId: 4, Title: 'Order flow', Status: 'ProfileApplied' }, { ArticleId: 6, Title: 'Invoice', Status: 'Refused', Message: 'It has a profile of its own.' }])];
        });
    });
    page.flush();
    checkAll(page);
    page.act(() => entry(page, 'Apply Document Profile (2)').trigger('click'));
    const modal = page.$('#ArticleBulkDocumentProfileModal');
    assert.ok(modal.hasClass('show'));
    assert.ok(modal.find('button:contains(Apply)').prop('disabled')); // no profile picked yet
    page.act(() => { modal.find('option:contains(Runbook)').prop('selected', true); modal.find('select').trigger('change'); });
    page.act(() => modal.find('button:contains(Apply)').trigger('click'));
    assert.deepEqual(calls, [{ Ids: [4, 6], DocumentProfileId: 9 }]);
    assert.equal(page.text('[data-testid="bulk-document-profile-results"]'), 'Order flow: ProfileApplied Invoice: Refused It has a profile of its own.');
});

test('the Articles list\'s Find and replace previews what it finds', () => {
    const calls = [];
    const page = list($httpBackend => $httpBackend.whenPOST('/api/ContentSearch/Replace/Preview').respond(recorder(calls)));
    page.flush();
    page.act($ => $('button:contains(Find and replace)').trigger('click'));
    page.act($ => $('#findReplaceText').val('Orders').trigger('input'));
    page.act(() => page.submit('form[name=findReplaceForm]'));
    assert.deepEqual(calls.map(call => [call[1], call[2].Q]), [['/api/ContentSearch/Replace/Preview', 'Orders']]);
});

test('an Article\'s Systems card picks systems in its modal, which the Article\'s Save sends', () => {
    const calls = [];
    const page = open('articleLinkedItems', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', DocumentType: 0, Systems: [] }]));
        $httpBackend.whenGET(/^\/api\/Systems\?/).respond(collection([{ SystemId: 2, Name: 'ERP' }, { SystemId: 3, Name: 'Webshop' }]));
        $httpBackend.whenPUT('/api/Articles/4').respond(recorder(calls));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    page.act($ => $('.card-header:contains(Systems) button:contains(Edit)').trigger('click'));
    page.act($ => { $('#EditModalSystems tr[ng-repeat="item in $data"]:contains(Webshop) input').trigger('click'); $('#EditModalSystems button:contains(Confirm)').trigger('click'); });
    assert.equal(page.text('.card:has(.card-header:contains(Systems)) li'), 'Webshop');
    page.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual(calls[0][2].Systems.map(system => system.SystemId), [3]);
});

test('a set\'s page shows its tags and renders the route picker its BizTalk wizard opens', () => {
    const page = open('bizTalkC4DiagramSet', $httpBackend => {
        $httpBackend.whenGET('/api/C4DiagramSets/1').respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform', Tags: [{ TagId: 7, Name: 'EDI' }] }]));
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond(routes);
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    assert.equal(page.text('[data-testid="set-detail-tags"]'), 'EDI');
    page.act(() => page.injector.get('bizTalkRoutePickerService').open({ logAgentValueId: 5 }));
    assert.ok(page.$('#BizTalkRoutePickerModal').hasClass('show'));
    assert.equal(page.$('#BizTalkRoutePickerModal tr[data-testid="biztalk-route-row"]').length, 3);
});

test('the Roles list deletes a role through its row actions, the Administrators role kept', () => {
    const calls = [];
    const page = open('roles', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([{ RoleId: 0, Name: 'Administrators', IsDeleted: false }, { RoleId: 2, Name: 'Operators', IsDeleted: false }]));
        $httpBackend.whenDELETE('/api/Roles/2').respond(recorder(calls));
    });
    page.flush();
    const row = name => page.$(`tr[ng-repeat^="role in $data"]:contains(${name})`);
    assert.ok(row('Administrators').find('a:contains(Delete)').hasClass('ng-hide'));
    assert.equal(row('Administrators').find('span.disabled:not(.ng-hide)').attr('title'), 'The Administrators Role can\'t be deleted.');
    page.act(() => row('Operators').find('a:contains(Delete)').trigger('click'));
    page.act($ => $('#ConfirmModalDelete button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls.map(call => call.slice(0, 2)), [['DELETE', '/api/Roles/2']]);
});
