const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// A row's menu item by its exact label, and what a page posted, put or deleted.
const item = (page, row, label) => page.$(row).find('a.dropdown-item').filter((i, a) => page.$(a).text().trim() === label);
const recorder = calls => (method, url, data) => { calls.push(method + ' ' + url + (data ? ' ' + data : '')); return [200, collection([{ Completed: true, DeletedIds: [5], Refusals: [] }])]; };

test('a repository list\'s Duplicate posts the copy\'s name, its Hard Delete reviews the impact and purges once acknowledged', () => {
    for (const route of ['Contracts', 'Domains', 'EndPoints', 'Integrations', 'Maps', 'MessageTypes', 'Services', 'Systems', 'BPMs', 'Resources']) {
        const Name = route.slice(0, -1), row = route === 'BPMs' ? 'bpm' : Name[0].toLowerCase() + Name.slice(1), calls = [];
        const page = open('allRights' + route, $httpBackend => {
            $httpBackend.whenGET(new RegExp(`^/api/${route}\\?`)).respond(collection([{ [Name + 'Id']: 4, Name: 'Orders', IsDeleted: false }, { [Name + 'Id']: 5, Name: 'Invoices', IsDeleted: true }]));
            $httpBackend.whenGET(/^\/api\/Resources\/\d+\/MonitorViews/).respond(collection([]));
            $httpBackend.whenGET(/^\/api\/(C4ComponentTypes\?numberOfItems=-1&page=-1$|Articles\/Links\/Counts\?)/).respond(collection([])); // the Contracts' type filter, the Integrations' articles
            $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/articles\/systems\/with-application\?/).respond([]); // the Systems' articles
            $httpBackend.whenPOST(/\/HardDelete\/Impact$/).respond((method, url, data) => { calls.push(method + ' ' + url + ' ' + data); return [200, collection([{ Items: [], Entities: [], Effects: [{ Effect: 'Removed', What: 'TagLinks', Count: 2 }], Views: [], Bpms: [] }])]; });
            $httpBackend.whenPOST(/./).respond(recorder(calls));
            $httpBackend.whenDELETE(/./).respond(recorder(calls));
        });
        page.flush();
        const rows = () => page.$(`tr[ng-repeat^="${row} in $data"]`).get(), expected = [];
        if (page.$('#DuplicateModal').length) {
            page.act(() => item(page, rows()[0], 'Duplicate').trigger('click'));
            assert.match(page.text('#DuplicateModal .modal-title'), /Orders/, route);
            const duplicate = page.$('#DuplicateModal button:contains(Duplicate)');
            assert.ok(duplicate.prop('disabled'), route); // no name given yet
            page.act($ => $('#DuplicateModalName').val('Orders copy').trigger('input'));
            page.act(() => duplicate.trigger('click'));
            expected.push(`POST /api/${route}/4/Duplicate {"Name":"Orders copy"}`);
        }
        if (route === 'BPMs') {
            page.act(() => item(page, rows()[0], 'Delete').trigger('click'));
            page.act($ => $('#ConfirmModalDelete button:contains(Yes)').trigger('click'));
            expected.push('DELETE /api/BPMs/4');
        }
        if (page.$('#RepositoryHardDeleteModal').length) {
            page.act(() => item(page, rows()[1], 'Hard Delete').trigger('click'));
            assert.equal(page.text('[data-testid=repository-harddelete-count]'), '1', route);
            assert.equal(page.text('[data-testid=impact-removed-taglinks] td:last'), '2', route);
            const purge = page.$('[data-testid=repository-harddelete-confirm]');
            assert.ok(purge.prop('disabled'), route); // not acknowledged yet
            page.act($ => $('[data-testid=repository-harddelete-acknowledge]').trigger('click'));
            page.act(() => purge.trigger('click'));
            assert.match(page.text('[data-testid=repository-harddelete-result]'), /Permanently deleted 1/, route);
            expected.push(`POST /api/${route}/HardDelete/Impact {"Ids":[5]}`, `POST /api/${route}/HardDelete/Batch {"Ids":[5]}`);
        }
        if (route === 'Resources') {
            page.act(() => item(page, rows()[1], 'Hard Delete').trigger('click'));
            page.act($ => $('#ConfirmModalHardDeleteResources button:contains(Yes)').trigger('click'));
            expected.push('POST /api/Resources/HardDelete/Batch {"Ids":[5]}');
        }
        assert.deepEqual(calls, expected, route);
    }
});

test('an edit page\'s Duplicate posts the copy\'s name to its item\'s route, its Delete and Restore confirms reach the item', () => {
    for (const [name, route, Name] of [['allRightsBpmDuplicate', 'BPMs', 'BPM'], ['allRightsIntegrationEdit', 'Integrations', 'Integration'], ['allRightsServiceEdit', 'Services', 'Service']]) {
        const calls = [], stored = { [Name + 'Id']: 1, Name: 'Orders', IsDeleted: false };
        const page = open(name, $httpBackend => {
            $httpBackend.whenGET(`/api/${route}/1`).respond(() => [200, collection([stored])]);
            $httpBackend.whenGET(/^\/api\/(Systems|BPMs)\?|CustomMetaDatas|^\/api\/Articles\/Links\?/).respond(collection([]));
            $httpBackend.whenPOST(/./).respond(recorder(calls));
            $httpBackend.whenDELETE(/./).respond((method, url) => { stored.IsDeleted = true; return recorder(calls)(method, url); });
            $httpBackend.whenPUT(/./).respond((method, url) => { stored.IsDeleted = false; return recorder(calls)(method, url); });
        });
        page.flush();
        const expected = [];
        if (page.$('button[title=Duplicate]').length) {
            page.act($ => $('button[title=Duplicate]').trigger('click'));
            page.act($ => $('#DuplicateModalName').val('Orders copy').trigger('input'));
            page.act($ => $('#DuplicateModal button:contains(Duplicate)').trigger('click'));
            expected.push(`POST /api/${route}/1/Duplicate {"Name":"Orders copy"}`);
        }
        if (route !== 'BPMs') {
            page.act($ => $('.footer button:contains(Delete)').trigger('click'));
            page.act($ => $('#ConfirmModalDelete button:contains(Yes)').trigger('click'));
            assert.ok(!page.$('.footer button:contains(Restore)').hasClass('ng-hide'), name); // loaded again, deleted
            page.act($ => $('#ConfirmModalRestore button:contains(Yes)').trigger('click'));
            expected.push(`DELETE /api/${route}/1`, `PUT /api/${route}/1/Restore`);
        }
        assert.deepEqual(calls, expected, name);
    }
});

test('a service\'s changed Direction or System is confirmed: No puts it back, Yes keeps it without the relations it loses', () => {
    const puts = [];
    const edit = open('allRightsServiceEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Services/1').respond(collection([{ ServiceId: 1, Name: 'Order intake', Direction: 0, System: { SystemId: 2, Name: 'ERP' },
            ServiceRelationsInbound: [{ ServiceId: 3, System: { SystemId: 2 } }], ServiceRelationsOutbound: [{ ServiceId: 4, System: { SystemId: 7 } }] }]));
        $httpBackend.whenGET(/^\/api\/Systems\?/).respond(collection([{ SystemId: 2, Name: 'ERP' }, { SystemId: 7, Name: 'Webshop' }]));
        $httpBackend.whenGET(/^\/api\/Articles\/Links\?/).respond(collection([])); // the documentation card
        $httpBackend.whenPUT('/api/Services/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    edit.flush();
    const direction = edit.$('#ServiceDirection'), pick = label => direction.find('option').filter((i, o) => o.textContent === label).prop('selected', true).end().end().trigger('change');
    edit.act(() => pick('Send'));
    assert.ok(edit.$('#ConfirmModalChangeDirection').hasClass('show'));
    edit.act($ => $('#ConfirmModalChangeDirection button:contains(No)').trigger('click'));
    assert.equal(direction.find('option:selected').text(), 'Receive');
    edit.act($ => $('#ServiceSystem').val('7').trigger('change'));
    edit.act($ => $('#ConfirmModalChangeSystem button:contains(Yes)').trigger('click'));
    edit.act(() => pick('Two Way Send'));
    edit.act($ => $('#ConfirmModalChangeDirection button:contains(Yes)').trigger('click'));
    edit.act($ => $('.footer button:contains(Save)').first().trigger('click'));
    assert.deepEqual([puts[0].Direction, puts[0].System.SystemId, puts[0].ServiceRelationsInbound, puts[0].ServiceRelationsOutbound], [11, 7, [], []]);
});

test('documentation health reloads, filters by rule, unlinks an orphan link, shows a change impact, and finds and replaces once previewed', () => {
    const calls = [];
    const page = open('allRightsDocumentationHealth', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/DocumentationHealth').respond((method, url) => { calls.push('GET ' + url); return [200, collection([
            { Rule: 9, ArticleId: 4, Title: 'Order flow', DocumentType: 0, Detail: 'Links to System 99', LinkId: 31 }, { Rule: 8, ArticleId: 5, Title: 'Payroll runbook', DocumentType: 1, Detail: 'Soft-deleted' }])]; });
        $httpBackend.whenGET(/^\/api\/Articles\?/).respond(collection([])); // the impact picker's documents
        $httpBackend.whenGET(/^\/api\/Articles\/6\/Impact/).respond((method, url) => { calls.push('GET ' + url); return [200, collection([{ ArticleId: 4, Title: 'Order flow', DocumentType: 0, Depth: 1, Kind: 0, Path: [] }])]; });
        $httpBackend.whenPOST('/api/ContentSearch/Replace/Preview').respond((method, url, data) => { calls.push('POST ' + url + ' ' + data); return [200, { OccurrenceCount: 2, Documents: [{ ArticleId: 4, Title: 'Order flow', DocumentType: 0, Stamp: 's1',
            Fields: [{ Key: 'body', Occurrences: [{ Id: 'o1', Before: 'Orders arrive', BeforeHighlights: [{ Start: 0, Length: 6 }], After: 'Requests arrive', Line: 3 }, { Id: 'o2', Before: 'Orders leave', After: 'Requests leave', Line: 5 }], ManualMatches: [] }] }] }]; });
        $httpBackend.whenPOST(/./).respond((method, url, data) => { calls.push('POST ' + url + ' ' + data); return [200, { ReplacedCount: 2, Documents: [{ ArticleId: 4, Title: 'Order flow', DocumentType: 0, Outcome: 'Replaced', ReplacedCount: 2 }] }]; });
    });
    page.flush();
    const rows = () => page.$('tr[ng-repeat="item in $data"]');
    page.act($ => $('button:contains(Reload)').trigger('click'));
    page.act($ => $('span.badge[ng-repeat^="count in ruleCounts"]:contains(Soft-deleted)').trigger('click'));
    assert.match(rows().text(), /Payroll runbook/);
    assert.doesNotMatch(rows().text(), /Order flow/);
    page.act($ => $('span.badge[ng-repeat^="count in ruleCounts"]:contains(Soft-deleted)').trigger('click'));
    page.act(() => rows().first().find('a:contains(Unlink)').trigger('click'));
    page.act($ => $('#ConfirmModalUnlink button:contains(Yes)').trigger('click'));

    const impact = page.window.angular.element(page.window.document.getElementById('ImpactDocument')).scope().impact;
    impact.document = { ArticleId: 6, Title: 'Order header', DocumentType: 1 }; // picked in the ui-select
    page.act($ => $('button:contains(Show impact)').trigger('click'));
    assert.match(page.text('tr[ng-repeat^="entry in impact.entries"]'), /Order flow/);

    page.act($ => $('button:contains(Find and replace)').trigger('click'));
    page.act(() => page.submit('form[name=findReplaceForm]'));
    assert.match(page.text('[data-testid=find-replace-warning]'), /Enter something/); // nothing to find: nothing asked
    page.act($ => { $('#findReplaceText').val('Orders').trigger('input'); $('#findReplaceWith').val('Requests').trigger('input'); });
    page.act(() => page.submit('form[name=findReplaceForm]'));
    assert.equal(page.text('[data-testid=content-replace-selected-count]'), '2');
    page.act($ => $('[data-testid=content-replace-select-none]').trigger('click'));
    page.act($ => $('[data-testid=content-replace-run]').trigger('click'));
    assert.match(page.text('[data-testid=find-replace-warning]'), /at least one/);
    page.act($ => $('[data-testid=content-replace-select-all]').trigger('click'));
    page.act($ => $('[data-testid=content-replace-run]').trigger('click'));
    assert.match(page.text('[data-testid=content-replace-result]'), /Replaced 2 occurrences/);
    const query = '{"Q":"Orders","Mode":"Phrase","MatchCase":false,"WholeWord":false,"Replacement":"Requests","DocumentTypes":[0,1,2]';
    assert.deepEqual(calls.filter(call => !/DocumentationHealth$/.test(call)), ['POST /api/Articles/Links/Delete/Batch {"Ids":[31]}', 'GET /api/Articles/6/Impact?depth=3',
        `POST /api/ContentSearch/Replace/Preview ${query}}`, `POST /api/ContentSearch/Replace ${query},"Selections":[{"ArticleId":4,"Stamp":"s1","OccurrenceIds":["o1","o2"]}]}`]);
    assert.equal(calls.filter(call => /DocumentationHealth$/.test(call)).length, 5); // loaded, reloaded, filtered twice, after the unlink
});

test('a message type\'s retention is saved, once confirmed when it keeps less; its Reindex posts it for reindexing', () => {
    const calls = [];
    const page = open('allRightsMessageTypes', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/MessageTypes\?/).respond(collection([{ MessageTypeId: 4, Name: 'Order', IsDeleted: false, DaysToKeepEvents: 30, DaysToKeepContext: 30, DaysToKeepBodies: null }]));
        $httpBackend.whenPUT(/./).respond(recorder(calls));
        $httpBackend.whenPOST(/./).respond(recorder(calls));
    });
    page.flush();
    const row = page.$('tr[ng-repeat^="messageType in $data"]').first(), save = () => page.$('#retentionModal .modal-footer button:contains(Save)');
    page.act(() => item(page, row, 'Edit Retention').trigger('click'));
    assert.match(page.text('#retentionModal .modal-title'), /for Order/);
    page.act($ => $('#retentionModal input[name=DaysToKeepEvents]').val('60').trigger('input'));
    page.act(() => save().trigger('click'));
    page.act(() => item(page, row, 'Edit Retention').trigger('click'));
    page.act($ => $('#retentionModal input[name=DaysToKeepContext]').val('10').trigger('input'));
    page.act(() => save().trigger('click'));
    assert.ok(page.$('#ConfirmModalConfigureRetention').hasClass('show')); // keeps less context than now: asked first
    assert.equal(calls.length, 1);
    page.act($ => $('#ConfirmModalConfigureRetention button:contains(Yes)').trigger('click'));
    page.act(() => item(page, row, 'Reindex').trigger('click'));
    assert.match(page.text('#ReindexModal .modal-body'), /Order/);
    page.act($ => $('#ReindexModal button:contains(Reindex)').trigger('click'));
    assert.deepEqual(calls, ['PUT /api/MessageTypes/EditRetentions {"MessageTypeIds":[4],"DaysToKeepEvents":60,"DaysToKeepContext":30,"DaysToKeepBodies":null}',
        'PUT /api/MessageTypes/EditRetentions {"MessageTypeIds":[4],"DaysToKeepEvents":30,"DaysToKeepContext":10,"DaysToKeepBodies":null}', 'POST /api/MessageTypes/Reindex [{"MessageTypeId":4,"Name":"Order"}]']);
});
