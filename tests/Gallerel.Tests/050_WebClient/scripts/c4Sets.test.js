const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

const diagrams = [{ C4DiagramId: 1, C4DiagramSetId: 1, Name: 'Order context', Level: 1, DiagramState: 1 }, { C4DiagramId: 2, C4DiagramSetId: 1, Name: 'Old orders', Level: 2, DiagramState: 3 }];

// The pages' reads (the diagrams, or `reads` by address), each call recorded as [method, url, body]; the others answer an
// empty list, or the item written (the sync routes their counts).
const answer = (calls, reads) => $httpBackend => {
    $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
    for (const verb of ['GET', 'POST', 'PUT', 'DELETE']) $httpBackend.when(verb, /^\/api\//).respond((method, url, data) => {
        url = decodeURIComponent(url);
        calls.push([method, url, data && JSON.parse(data)]);
        if (method === 'GET') return [200, reads[url] || collection(url.startsWith('/api/C4Diagrams?') ? diagrams : [])];
        return [200, /sync-links/.test(url) ? { DiagramsSynced: 1, LinksCreated: 2, LinksRemoved: 0, Warnings: [] } : collection([{ C4DiagramId: 9, C4DiagramSetId: 1, Name: 'Order flow' }])];
    });
};
const writes = calls => calls.filter(c => c[0] !== 'GET');
const yes = (page, modal) => page.act($ => $(modal + ' button:contains(Yes)').trigger('click'));
const diagramReads = { '/api/C4Diagrams/1': collection([diagrams[0]]), '/api/C4Diagrams/2': collection([diagrams[1]]) };

test('a set\'s page edits its set, creates, edits, clones, archives and deletes its diagrams, syncs their links and exports them', async () => {
    const calls = [], drawn = [];
    const page = open('c4SetAllRights', answer(calls, { ...diagramReads, '/api/C4DiagramSets/1': collection([{ C4DiagramSetId: 1, Name: 'Order platform', DiagramMode: 1 }]),
        '/api/C4DiagramSets/1/Roles': collection([{ RoleId: 2, Name: 'Architects' }]), '/api/C4Diagrams/1/mermaid': 'C4Context', '/api/C4Diagrams/2/mermaid': 'C4Container' }), window => {
        window.mermaid = { render: (id, markup) => { drawn.push(markup); return Promise.resolve({ svg: '<svg>' + markup + '</svg>' }); } };
        window.URL.createObjectURL = blob => { page.zip = blob; return 'blob:zip'; };
        window.HTMLAnchorElement.prototype.click = function () { page.downloaded = this.download; };
        window.setImmediate = (fn, ...args) => window.setTimeout(() => fn(...args)); // JSZip's own asks jsdom's postMessage for a source it does not give
    });
    page.flush();
    page.act($ => $('[data-testid="set-edit-btn"]').trigger('click'));
    const name = page.$('#EditDiagramSetModal input[ng-model="editSet.Name"]'), save = page.$('[data-testid="edit-set-save-button"]');
    page.act(() => name.val('').trigger('input'));
    page.act(() => save.trigger('click'));
    assert.equal(writes(calls).length, 0);
    page.act(() => name.val('Order platform 2').trigger('input'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(writes(calls.splice(0)), [['PUT', '/api/C4DiagramSets/1', { C4DiagramSetId: 1, Name: 'Order platform 2', DiagramMode: 1, Roles: [{ RoleId: 2, Name: 'Architects' }] }]]);

    page.act($ => $('[data-testid="set-new-diagram-btn"]').first().trigger('click'));
    page.act($ => $('#c4DiagramName').val('Order flow').trigger('input'));
    page.act($ => $('#CreateC4DiagramModal .modal-footer button:contains(Create)').trigger('click'));
    assert.deepEqual(writes(calls.splice(0)), [['POST', '/api/C4Diagrams', { C4DiagramSetId: 1, Name: 'Order flow', Description: '', DiagramType: 1, DiagramState: 2, DiagramMode: 1, Tags: [] }]]);

    const rows = () => page.$('tr[ng-repeat^="diagram in $data"]');
    page.act(() => rows().eq(0).find('[data-testid="diagram-row-edit-btn"]').trigger('click'));
    page.act($ => $('#c4EditDescription').val('How orders flow').trigger('input'));
    page.act($ => $('#c4EditPropertiesModal .modal-footer button:contains(Save)').first().trigger('click'));
    const [[method, url, edited]] = writes(calls.splice(0));
    assert.deepEqual([method, url, edited.Description], ['PUT', '/api/C4Diagrams/1', 'How orders flow']);
    page.act(() => rows().eq(0).find('a:contains(Clone as Draft)').trigger('click'));
    page.act(() => rows().eq(0).find('a:contains(Archive)').trigger('click'));
    yes(page, '#ConfirmModalArchive');
    page.act(() => rows().eq(1).find('a:contains(Hard Delete)').trigger('click'));
    yes(page, '#ConfirmModalDelete');
    assert.deepEqual(writes(calls.splice(0)), [['POST', '/api/C4Diagrams/1/Clone?diagramState=2', {}], ['POST', '/api/C4Diagrams/Delete/Batch', { Ids: [1] }], ['DELETE', '/api/C4Diagrams/2', undefined]]);

    // Sync lists the diagrams not archived; Clear selected links once confirmed.
    page.act($ => $('[data-testid="set-sync-btn"]').trigger('click'));
    page.act($ => $('[data-testid="set-sync-execute-btn"]').trigger('click'));
    assert.match(page.text('[data-testid="set-sync-result"]'), /1 diagrams: 2 links created/);
    page.act($ => $('[data-testid="set-sync-btn"]').trigger('click'));
    page.act($ => $('[data-testid="set-sync-clear-btn"]').trigger('click'));
    yes(page, '#ConfirmModalClearSyncLinks');
    assert.deepEqual(writes(calls.splice(0)), [['POST', '/api/C4DiagramSets/1/sync-links', { DiagramIds: [1], AddOnly: true }], ['POST', '/api/C4DiagramSets/1/sync-links/clear', { DiagramIds: [1] }]]);

    // SVGs: the diagrams checked are drawn from their markup into one ZIP.
    page.act($ => $('[data-testid="set-export-svg-zip"]').trigger('click'));
    page.act($ => $('[data-testid="set-export-zip-checkbox"]').first().trigger('click')); // Old orders
    page.act($ => $('[data-testid="set-export-zip-confirm"]').trigger('click'));
    for (let i = 0; i < 100 && !page.zip; i++) { await new Promise(r => setTimeout(r, 10)); page.act(() => { }); }
    const bytes = await new Promise(done => { const reader = new page.window.FileReader(); reader.onload = () => done(reader.result); reader.readAsArrayBuffer(page.zip); });
    const zip = await page.window.JSZip.loadAsync(new page.window.Uint8Array(bytes));
    assert.deepEqual([drawn, page.downloaded], [['C4Context'], 'Order platform-svg.zip']);
    assert.deepEqual(Object.keys(zip.files), ['Order context.svg']);
});

test('Add Diagram Set posts the new set once it has a Name, and the list reloads', () => {
    const calls = [];
    const page = open('c4SetsAllRights', answer(calls, { '/api/C4DiagramSets/DefaultRolesInViews': collection([{ RoleId: 0, Name: 'Administrator' }]) }));
    page.flush();
    page.act($ => $('button:contains(Add Diagram Set)').first().trigger('click'));
    const save = page.$('[data-testid="edit-set-save-button"]');
    page.act(() => save.trigger('click'));
    assert.equal(writes(calls).length, 0);
    page.act($ => $('#EditDiagramSetModal input[ng-model="editSet.Name"]').val('Billing').trigger('input'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(writes(calls), [['POST', '/api/C4DiagramSets', { Name: 'Billing', Description: '', WebSite: '', DiagramMode: 1, Tags: [], Roles: [{ RoleId: 0, Name: 'Administrator' }] }]]);
    assert.equal(calls.filter(c => c[1].startsWith('/api/C4DiagramSets?')).length, 2);
});

test('/Admin/C4Diagrams lists every diagram, and an archived one is deleted from its properties', () => {
    const calls = [];
    const page = open('c4DiagramsAdmin', answer(calls, diagramReads));
    page.flush();
    assert.ok(calls.some(c => c[1].startsWith('/api/C4Diagrams?') && !c[1].includes('c4DiagramSetId')));
    page.act($ => $('tr[ng-repeat^="diagram in $data"]').eq(1).find('a:contains(Edit Properties)').trigger('click'));
    page.act($ => $('[data-testid="edit-properties-delete-btn"]').trigger('click'));
    yes(page, '#ConfirmModalDeleteEditedDiagram');
    assert.deepEqual(writes(calls), [['DELETE', '/api/C4Diagrams/2', undefined]]);
});
