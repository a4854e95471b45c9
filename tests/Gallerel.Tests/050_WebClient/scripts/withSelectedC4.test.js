const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// Issue 105 (item 1): the With Selected menus of the Component Types list and the C4 diagrams table. An entry of the
// menu by the start of its label; a row's check box.
const entry = (page, label) => page.$('[data-testid="with-selected-action"]').filter((i, b) => page.$(b).text().trim().startsWith(label));
const label = (page, text) => entry(page, text).clone().children('small').remove().end().text().replace(/\s+/g, ' ').trim();
const checkRow = (page, i) => page.act(() => page.$('[data-testid="with-selected-row"]').eq(i).trigger('click'));
const checkAll = page => page.act($ => $('#multiCheckAll').trigger('click'));
const names = (page, modal) => page.$(modal + ' li').get().map(li => li.textContent);
const posted = (calls, answer) => (method, url, data) => { calls.push([method, url, JSON.parse(data)]); return [200, collection(answer || [])]; };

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
