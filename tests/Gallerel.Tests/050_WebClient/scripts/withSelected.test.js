const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The lists' With Selected menus (Parts/Tables/_WithSelected*; the Component Types list's and
// the C4 diagrams table's too), the Contracts list and the route picker's pager (Parts/Tables/_SimplePager). An entry of the menu by the start of its label; a row's check box.
const entry = (page, label) => page.$('[data-testid="with-selected-action"]').filter((i, b) => page.$(b).text().trim().startsWith(label));
const label = (page, text) => entry(page, text).clone().children('small').remove().end().text().replace(/\s+/g, ' ').trim();
const checkRow = (page, i) => page.act(() => page.$('[data-testid="with-selected-row"]').eq(i).trigger('click'));
const checkAll = page => page.act($ => $('#multiCheckAll').trigger('click'));
const names = (page, modal) => page.$(modal + ' li').get().map(li => li.textContent);
const posted = (calls, answer) => (method, url, data) => { calls.push([method, url, data && JSON.parse(data)]); return [200, collection(answer || [])]; };

test('the End Points list documents the checked BizTalk ports and deletes the checked end points, the default one kept out and a refused one named', () => {
    const calls = [];
    const page = open('bizTalkEndPoints', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/EndPoints\?/).respond(collection([{ EndPointId: 0, Name: 'Unknown', IsDeleted: false },
            { EndPointId: 2, Name: 'ReceiveOrders', LogAgent: { LogAgentId: 1 }, EndPointType: { EndPointTypeId: 1 }, IsDeleted: false }, { EndPointId: 3, Name: 'Orders queue', EndPointType: { EndPointTypeId: 9 }, IsDeleted: false }]));
        $httpBackend.whenGET('/api/C4/BizTalk/articles/endpoints/2/context').respond({ EndPointId: 2, EndPointName: 'ReceiveOrders', LogAgentValueId: 5, BuildingBlock: 'rp:ReceiveOrders', Applications: ['Orders'], Routes: [] });
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/generate').respond((method, url, data) => { calls.push([method, url, JSON.parse(data)]); return [200, { Documents: [{ Title: 'ReceiveOrders', ArticleId: 12, Outcome: 'Created' }] }]; });
        $httpBackend.whenPOST('/api/EndPoints/Delete/Batch').respond(posted(calls, [{ Status: 'Ok' }, { Status: 'Refused' }]));
    });
    page.flush();
    checkAll(page);
    assert.equal(label(page, 'Document these ports'), 'Document these ports (1)');
    page.act(() => entry(page, 'Document these ports').trigger('click'));
    assert.deepEqual(calls[0][2].Articles.BuildingBlocks, ['rp:ReceiveOrders']);
    assert.equal(page.text('[data-testid="endpoint-article-outcome"]'), 'ReceiveOrders ReceiveOrders Created');

    assert.equal(label(page, 'Delete'), 'Delete (2)');
    page.act(() => entry(page, 'Delete').trigger('click'));
    assert.match(page.text('#batchConfirmDelete .modal-body'), /^Delete 2 End Points\? Deleted End Points can be restored\./);
    assert.deepEqual(names(page, '#batchConfirmDelete'), ['ReceiveOrders', 'Orders queue']);
    page.act($ => $('#batchConfirmDelete button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls[1], ['POST', '/api/EndPoints/Delete/Batch', { Ids: [2, 3] }]);
    assert.match(page.text('body'), /Not changed: Orders queue/); // the one the Web API refused, named after the list reloaded
});

test('the Integrations list regenerates the Integration Articles of the checked integrations that have them', () => {
    const posts = [];
    const page = open('bizTalkIntegrations', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Integrations\?/).respond(collection([{ IntegrationId: 1, Name: 'Order flow' }, { IntegrationId: 2, Name: 'Payroll' }]));
        $httpBackend.whenGET('/api/Articles/Links/Counts?entityIds=1,2&entityType=Integration').respond(collection([{ EntityId: 1, ArticleCount: 1 }]));
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=Integration').respond(collection([{ ArticleId: 12, EntityId: 1 }]));
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/select').respond([{ ArticleId: 12, LogAgentValueId: 5, Title: 'INT0042: Orders', Routes: [] }]);
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/refresh').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, { Runs: [{ Documents: [{ Title: 'INT0042: Orders', ArticleId: 12, Outcome: 'Updated' }] }], Refused: [] }]; });
    });
    page.flush();
    checkRow(page, 1);
    assert.ok(entry(page, 'Regenerate from BizTalk').hasClass('ng-hide')); // Payroll has no Integration Article
    checkRow(page, 0);
    assert.equal(label(page, 'Regenerate from BizTalk'), 'Regenerate from BizTalk (1)');
    page.act(() => entry(page, 'Regenerate from BizTalk').trigger('click'));
    assert.deepEqual(posts, [{ ArticleIds: [12], Options: null, BizTalkMonitorAgentId: null }]);
    assert.equal(page.text('[data-testid="integration-article-outcome"]'), 'INT0042: Orders INT0042: Orders Updated');
});

test('the Articles list saves the checked documents\' tags and permanently deletes the deleted ones, a shipped one kept out and the refusal\'s users shown', () => {
    const calls = [];
    const page = open('allRightsArticles', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Articles\?/).respond(collection([{ ArticleId: 4, Title: 'Order flow', IsDeleted: true, Tags: [] },
            { ArticleId: 5, Title: 'Shipped guide', IsDeleted: true, IsShipped: true, Tags: [] }, { ArticleId: 6, Title: 'Invoice', IsDeleted: false, Tags: [{ TagId: 7, Name: 'EDI' }] }]));
        $httpBackend.whenGET(/^\/api\/Articles\/Revisions\/Counts/).respond(collection([]));
        $httpBackend.whenPOST('/api/Articles/Bulk/Tags').respond(posted(calls));
        $httpBackend.whenPOST('/api/Articles/Bulk/HardDelete').respond((method, url, data) => {
            calls.push([method, url, JSON.parse(data)]);
            return [200, collection([{ ArticleId: 4, Title: 'Order flow', Status: 'Refused', Blockers: [{ ArticleId: 9, Title: 'Overview', Reason: 'It includes this snippet.' }] }])];
        });
    });
    page.flush();
    checkAll(page);
    page.act(() => entry(page, 'Manage Tags').trigger('click'));
    assert.ok(page.$('#ManageTagsModal').hasClass('show'));
    assert.equal(page.text('#ManageTagsModal [data-testid="manage-tags-row"]'), 'EDI 1 of 3 All As is None');
    const save = page.$('[data-testid="manage-tags-consolidate"] [data-testid="manage-tags-save-section"]');
    assert.ok(save.prop('disabled')); // nothing changed yet
    page.act($ => $('#ManageTagsModal-all-7').trigger('click'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(calls[0], ['POST', '/api/Articles/Bulk/Tags', { Ids: [4, 5, 6], AddTagIds: [7], RemoveTagIds: [] }]);

    assert.equal(label(page, 'Permanently Delete'), 'Permanently Delete (1)');
    page.act(() => entry(page, 'Permanently Delete').trigger('click'));
    assert.match(page.text('#ConfirmModalBulkHardDelete .modal-body'), /^Permanently delete 1 deleted Article\?/);
    page.act($ => $('#ConfirmModalBulkHardDelete button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls[1], ['POST', '/api/Articles/Bulk/HardDelete', { Ids: [4] }]);
    assert.ok(!page.$('[data-testid="hard-delete-blockers"]').hasClass('ng-hide'));
    assert.match(page.text('[data-testid="hard-delete-blockers"] li'), /Overview.*It includes this snippet\./);
});

test('the Images page archives the checked images and erases the archived ones, each through its own route', () => {
    const calls = [];
    const assets = [{ SharedAssetId: 1, Name: 'order-flow', Title: 'Order flow', ContentType: 'image/png', IsDeleted: false, Tags: [{ TagId: 7, Name: 'EDI' }] },
        { SharedAssetId: 2, Name: 'old-logo', Title: 'Old logo', ContentType: 'image/png', IsDeleted: true, Tags: [] }];
    const page = open('images', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/SharedAssets\?/).respond(() => [200, assets, { 'X-Total-Count': '2' }]);
        for (const method of ['PUT', 'DELETE']) $httpBackend.when(method, /^\/api\/SharedAssets\//).respond((m, url, data) => { calls.push([m, url, data && JSON.parse(data).Tags]); return [200, {}]; });
    });
    page.flush();
    checkAll(page);
    page.act(() => entry(page, 'Manage Tags').trigger('click'));
    page.act($ => $('#ManageTagsModal-none-7').trigger('click'));
    page.act($ => $('[data-testid="manage-tags-consolidate"] [data-testid="manage-tags-save-section"]').trigger('click'));
    page.act(() => entry(page, 'Archive').trigger('click'));
    assert.deepEqual(names(page, '#batchConfirmDelete'), ['order-flow']);
    page.act($ => $('#batchConfirmDelete button:contains(Yes)').trigger('click'));
    page.act(() => entry(page, 'Permanently Delete').trigger('click'));
    page.act($ => $('#ConfirmModalBatchHardDeleteImage button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls, [['PUT', '/api/SharedAssets/1', []], ['PUT', '/api/SharedAssets/2', []], ['DELETE', '/api/SharedAssets/1', undefined], ['DELETE', '/api/SharedAssets/2/HardDelete', undefined]]);
});

test('the Contracts list offers nothing while nothing is checked, restores the checked deleted ones and reviews their hard delete', () => {
    const calls = [];
    const page = open('allRightsContracts', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Contracts\?/).respond(collection([{ ContractId: 4, Name: 'Orders', IsDeleted: false }, { ContractId: 5, Name: 'Invoices', IsDeleted: true }]));
        $httpBackend.whenGET('/api/C4ComponentTypes?numberOfItems=-1&page=-1').respond(collection([]));
        $httpBackend.whenPOST('/api/Contracts/Restore/Batch').respond(posted(calls));
        $httpBackend.whenPOST('/api/Contracts/HardDelete/Impact').respond((method, url, data) => { calls.push([method, url, JSON.parse(data)]); return [200, collection([{ Items: [], Entities: [], Effects: [], Views: [], Bpms: [] }])]; });
    });
    page.flush();
    assert.ok(page.$('[data-testid="with-selected-toggle"]').prop('disabled'));
    page.act(() => entry(page, 'Manage Tags').trigger('click'));
    assert.ok(!page.$('#ManageTagsModal').hasClass('show'));
    checkRow(page, 1);
    assert.ok(entry(page, 'Delete').hasClass('ng-hide'));
    page.act(() => entry(page, 'Restore').trigger('click'));
    assert.match(page.text('#batchConfirmRestore .modal-body'), /^Restore 1 Contract\?/);
    assert.deepEqual(names(page, '#batchConfirmRestore'), ['Invoices']);
    page.act($ => $('#batchConfirmRestore button:contains(Yes)').trigger('click'));
    page.act(() => entry(page, 'Permanently Delete').trigger('click'));
    assert.ok(page.$('#RepositoryHardDeleteModal').hasClass('show'));
    assert.deepEqual(calls, [['POST', '/api/Contracts/Restore/Batch', { Ids: [5] }], ['POST', '/api/Contracts/HardDelete/Impact', { Ids: [5] }]]);
});

test('the route picker pages through the routes with its pager, which offers no page before the first', () => {
    const gets = [];
    const route = id => ({ Id: id, SubscriberName: id, SubscriberKind: 'SendPort', Sources: [], PublishedBy: [], ActivatingReceiveShapes: [], AlsoIn: [] });
    const page = open('bizTalkIntegrationEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=3').respond(collection([])); // the documentation card
        $httpBackend.whenGET('/api/Integrations/1').respond(collection([{ IntegrationId: 1, Name: 'Order flow' }]));
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=Integration').respond(collection([{ ArticleId: 12, EntityId: 1 }]));
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/select').respond([{ ArticleId: 12, LogAgentValueId: 5, Title: 'INT0042: Orders', Routes: [] }]);
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond((method, url) => {
            gets.push(url.replace(/^.*\?/, ''));
            return [200, { Total: 120, Skip: 0, Take: 50, Items: [route('sp:SP_Orders')], Applications: [], EntryPoints: [], SubscriberTypes: [], Adapters: [], MessageTypes: [], Properties: [], Statuses: [], IntegrationKeys: [] }];
        });
    });
    page.flush();
    page.act($ => $('[data-testid="integration-edit-biztalk-routes"]').trigger('click'));
    const pager = page.$('[data-testid="biztalk-route-picker-pager-top"]');
    assert.equal(pager.find('[data-testid="pager-page"]').text(), 'Page 1 of 3');
    assert.ok(pager.find('[data-testid="pager-previous"]').prop('disabled'));
    page.act(() => pager.find('[data-testid="pager-next"]').trigger('click'));
    assert.equal(pager.find('[data-testid="pager-page"]').text(), 'Page 2 of 3');
    page.act(() => pager.find('[data-testid="pager-size"]').val('number:100').trigger('change'));
    assert.deepEqual(gets.map(query => query.match(/skip=\d+&take=\d+/)[0]), ['skip=0&take=50', 'skip=50&take=50', 'skip=0&take=100']);
    assert.equal(pager.find('[data-testid="pager-page"]').text(), 'Page 1 of 2');
});

test('the Component Types list deletes and permanently deletes the checked types, a built-in one kept out', () => {
    const calls = [];
    const page = open('componentTypesAllRights', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4ComponentTypes\?/).respond(collection([{ TypeId: 1, Name: 'Message queue', IsBuiltIn: true },
            { TypeId: 2, Name: 'Web API' }, { TypeId: 3, Name: 'Old queue', IsDeleted: true }]));
        $httpBackend.whenPOST('/api/C4ComponentTypes/Delete/Batch').respond(posted(calls, ['Deleted']));
        $httpBackend.whenPOST('/api/C4ComponentTypes/HardDelete/Batch').respond(posted(calls, [{ Completed: true, DeletedIds: [3], Refusals: [] }]));
    });
    page.flush();
    checkRow(page, 0);
    assert.ok(entry(page, 'Delete').prop('disabled')); // only the built-in type is checked
    assert.equal(entry(page, 'Delete').find('small').text(), 'Built-in types can\'t be deleted.');
    checkAll(page);
    assert.deepEqual([label(page, 'Restore'), label(page, 'Delete'), label(page, 'Permanently Delete')], ['Restore (1)', 'Delete (1)', 'Permanently Delete (1)']);
    page.act(() => entry(page, 'Delete').trigger('click'));
    assert.deepEqual(names(page, '#batchConfirmDelete'), ['Web API']);
    page.act($ => $('#batchConfirmDelete button:contains(Yes)').trigger('click')); // the rows stay checked as the list reloads
    page.act(() => entry(page, 'Permanently Delete').trigger('click'));
    assert.match(page.text('#ConfirmModalHardDeleteComponentTypes .modal-body'), /^Permanently delete 1 deleted Component Type\?/);
    page.act($ => $('#ConfirmModalHardDeleteComponentTypes button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls, [['POST', '/api/C4ComponentTypes/Delete/Batch', { Ids: [2] }], ['POST', '/api/C4ComponentTypes/HardDelete/Batch', { Ids: [3] }]]);
});

test('a C4 set\'s diagrams table tags, archives and permanently deletes the checked diagrams, an archived one only for good', () => {
    const calls = [];
    const page = open('c4SetAllRights', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?/).respond(collection([{ C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Order containers', DiagramType: 2, DiagramState: 1, Tags: [] },
            { C4DiagramId: 3, C4DiagramSetId: 1, Name: 'Old context', DiagramType: 1, DiagramState: 3, Tags: [{ TagId: 7, Name: 'EDI' }] }]));
        $httpBackend.whenPOST('/api/C4Diagrams/Tags/Batch').respond(posted(calls, ['TagsChanged', 'Unchanged']));
        $httpBackend.whenPOST('/api/C4Diagrams/Delete/Batch').respond(posted(calls, ['Deleted']));
        $httpBackend.whenPOST('/api/C4Diagrams/HardDelete/Batch').respond(posted(calls, [{ Completed: true, DeletedIds: [], Refusals: [{ Id: 3, Name: 'Old context', Reason: 'Referenced' }] }]));
        $httpBackend.whenGET(/^\/api\//).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
    });
    page.flush();
    checkRow(page, 0);
    assert.ok(entry(page, 'Permanently Delete').hasClass('ng-hide')); // the checked diagram is not archived
    checkAll(page);
    page.act(() => entry(page, 'Manage Tags').trigger('click'));
    page.act($ => $('#ManageTagsModal-all-7').trigger('click'));
    page.act(() => page.$('[data-testid="manage-tags-consolidate"] [data-testid="manage-tags-save-section"]').trigger('click'));
    assert.equal(label(page, 'Delete'), 'Delete (1)');
    page.act(() => entry(page, 'Delete').trigger('click'));
    assert.match(page.text('#batchConfirmDelete .modal-body'), /^Archive 1 C4 Diagram\?/);
    assert.deepEqual(names(page, '#batchConfirmDelete'), ['Order containers']);
    page.act($ => $('#batchConfirmDelete button:contains(Yes)').trigger('click')); // the rows stay checked as the list reloads
    page.act(() => entry(page, 'Permanently Delete').trigger('click'));
    page.act($ => $('#ConfirmModalHardDeleteDiagrams button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls, [['POST', '/api/C4Diagrams/Tags/Batch', { Ids: [2, 3], AddTagIds: [7], RemoveTagIds: [] }],
        ['POST', '/api/C4Diagrams/Delete/Batch', { Ids: [2] }], ['POST', '/api/C4Diagrams/HardDelete/Batch', { Ids: [3] }]]);
    assert.match(page.text('body'), /Not deleted: Old context \(Referenced\)/);
});
