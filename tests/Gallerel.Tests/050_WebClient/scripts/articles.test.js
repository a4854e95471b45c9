const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The calls a page made, as [method, url, body], each answered with what it sent.
const recorder = calls => (method, url, data) => { calls.push([method, url, data ? JSON.parse(data) : undefined]); return [200, collection([data ? JSON.parse(data) : {}])]; };
const scopeOf = (page, selector) => page.window.angular.element(page.$(selector)).scope();

test('an article\'s history opens a revision against the current text, restores it and deletes one; Delete deletes the article', () => {
    const calls = [];
    const page = open('articleEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', ContentType: 1, Content: 'Orders arrive by queue.' }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/Articles/4/Revisions').respond(collection([{ ArticleRevisionId: 11, ArticleId: 4, RevisionNumber: 1 }, { ArticleRevisionId: 12, ArticleId: 4, RevisionNumber: 2 }]));
        $httpBackend.whenGET('/api/Articles/4/Revisions/12').respond(collection([{ Revision: { ArticleRevisionId: 12, ArticleId: 4, RevisionNumber: 2, ComposedContent: 'Orders arrive by mail.', Parts: [] }, Current: { ComposedContent: 'Orders arrive by queue.', Parts: [] } }]));
        $httpBackend.whenPOST(/\/Restore$/).respond(recorder(calls));
        $httpBackend.whenDELETE(/^\/api\/Articles\/4/).respond(recorder(calls));
    });
    page.flush();
    page.act($ => $('[data-testid="article-history-show"]').trigger('click'));
    page.act($ => $('a:contains("Revision 2")').trigger('click'));
    assert.match(page.$('#ArticleRevisionModal pre').html(), /<del[^>]*>Orders arrive by mail\.<\/del><ins[^>]*>Orders arrive by queue\.<\/ins>/);
    page.act($ => $('#ArticleRevisionModal button:contains("Restore whole document")').trigger('click'));
    assert.match(page.text('#ConfirmModalRestoreRevision .modal-body'), /Revision 2/);
    page.act($ => $('#ConfirmModalRestoreRevision button:contains(Yes)').trigger('click'));
    page.act($ => $('#ArticleRevisionModal button:contains(Delete)').trigger('click'));
    page.act($ => $('#ConfirmModalDeleteRevision button:contains(Yes)').trigger('click'));
    page.act($ => $('#ConfirmModalDelete button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls.map(c => c.slice(0, 3)), [['POST', '/api/Articles/4/Revisions/12/Restore', { PartId: null }], ['DELETE', '/api/Articles/4/Revisions/12', undefined], ['DELETE', '/api/Articles/4', undefined]]);
});

test('a snippet\'s Clone asks the copy\'s name (none given, none made) and duplicates it', () => {
    const calls = [];
    const page = open('allRightsSnippetEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order header', DocumentType: 1, IsShipped: true }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenPOST('/api/Articles/4/Duplicate').respond(recorder(calls));
    });
    page.flush();
    page.act($ => $('[data-testid="clone-to-customize"]').trigger('click'));
    assert.ok(page.$('#DuplicateModal').hasClass('show'));
    assert.ok(page.$('#DuplicateModal button:contains(Duplicate)').prop('disabled'));
    page.act($ => $('#DuplicateModalName').val('Order header (ours)').trigger('input'));
    page.act($ => $('#DuplicateModal button:contains(Duplicate)').trigger('click'));
    assert.deepEqual(calls, [['POST', '/api/Articles/4/Duplicate', { Name: 'Order header (ours)' }]]);
});

test('a Document Profile\'s structure gets a Snippet and a Content part, which Save puts to its parts', () => {
    const calls = [];
    const page = open('documentProfileEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Runbook', Slug: 'runbook', DocumentType: 3 }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/Articles/4/Parts').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=1/).respond(collection([{ ArticleId: 7, Title: 'Header' }]));
        $httpBackend.whenGET('/api/Articles/GeneratedSections').respond(collection([]));
        $httpBackend.whenPUT(/^\/api\/Articles\/4/).respond(recorder(calls));
    });
    page.flush();
    page.act($ => $('button:contains("Snippet Part")').trigger('click'));
    page.act($ => $('button:contains("Content Part")').trigger('click'));
    scopeOf(page, '[ng-controller=articleController]').documentProfileDesigner.parts[0].snippetArticleId = 7;
    page.act($ => $('button[ng-click="save()"]').first().trigger('click'));
    assert.deepEqual(calls.map(c => c[1]), ['/api/Articles/4', '/api/Articles/4/Parts']);
    assert.deepEqual(calls[1][2].Parts.map(p => [p.Kind, p.SnippetArticleId, p.SortOrder, p.IsMasterContentPart]), [[1, 7, 0, false], [0, undefined, 1, true]]);
});

test('the Articles list duplicates a row, purges its revisions and compares it with its newest revision', () => {
    const calls = [];
    const page = open('allRightsArticles', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Articles\?/).respond(collection([{ ArticleId: 4, Title: 'Order flow', DocumentType: 0, IsDeleted: false }]));
        $httpBackend.whenGET('/api/Articles/Revisions/Counts?ids=4').respond(collection([{ ArticleId: 4, RevisionCount: 2 }]));
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Content: 'Orders arrive by queue.' }]));
        $httpBackend.whenGET('/api/Articles/4/Revisions').respond(collection([{ ArticleRevisionId: 12, ArticleId: 4, RevisionNumber: 2 }]));
        $httpBackend.whenGET('/api/Articles/4/Revisions/12').respond(collection([{ Revision: { ComposedContent: 'Orders arrive by mail.' } }]));
        $httpBackend.whenPOST(/^\/api\/Articles\//).respond(recorder(calls));
    });
    page.flush();
    page.act($ => $('a:contains(Duplicate)').trigger('click'));
    page.act($ => $('#DuplicateModalName').val('Order flow 2').trigger('input'));
    page.act($ => $('#DuplicateModal button:contains(Duplicate)').trigger('click'));
    page.act($ => $('[data-testid="article-purge-revisions-4"]').trigger('click'));
    page.act($ => $('#ArticlePurgeRevisionsModal button:contains(Yes)').trigger('click'));
    assert.deepEqual(calls, [['POST', '/api/Articles/4/Duplicate', { Name: 'Order flow 2' }], ['POST', '/api/Articles/Bulk/PurgeRevisions', { Ids: [4], KeepNewest: null }]]);
    page.act($ => $('[data-testid="article-row-compare-4"]').trigger('click'));
    assert.equal(page.text('[data-testid="compare-side-left-revision"] span:not(.ng-hide) > strong'), 'Revision 2');
    assert.match(page.$('#ArticleCompareModal [ng-bind-html="compare.diff.html"]').html(), /<del[^>]*>Orders arrive by mail\.<\/del><ins[^>]*>Orders arrive by queue\.<\/ins>/);
});

test('the C4 article editor: the new article\'s slug follows its title, Continue goes to its content, Save posts it', () => {
    const calls = [];
    const page = open('c4Diagram', $httpBackend => {
        $httpBackend.whenGET('/api/C4Diagrams/1').respond(collection([{ C4DiagramId: 1, C4DiagramSetId: 0, Name: 'Order context', DiagramState: 1, Nodes: [], Connectors: [], CustomMetaDatas: [] }]));
        $httpBackend.whenGET('/api/C4Diagrams/1/mermaid').respond(200, 'C4Context\n  title Order context');
        $httpBackend.whenGET('/api/C4Diagrams/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenPOST('/api/Articles').respond(recorder(calls));
    });
    page.flush();
    page.act(() => scopeOf(page, '[ng-controller=c4ArticleEditorController]').modal.open());
    page.act($ => $('#c4aeTitleInput').val('Order Intake & Routing').trigger('input'));
    assert.equal(page.$('[data-testid="c4ae-slug"]').val(), 'order-intake-routing');
    page.act($ => $('[data-testid="c4ae-next"]').trigger('click'));
    assert.ok(page.$('[data-testid="c4ae-content-step"]').is(':visible') || !page.$('[data-testid="c4ae-content-step"]').hasClass('ng-hide'));
    page.act($ => $('[data-testid="c4ae-save"]').trigger('click'));
    assert.deepEqual(calls.map(c => [c[1], c[2].Title, c[2].Slug]), [['/api/Articles', 'Order Intake & Routing', 'order-intake-routing']]);
});
