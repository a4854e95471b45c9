const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The split editor (an article's content, a stylesheet's template), a profile part's New
// Snippet and the custom metadata preview.
const recorder = calls => (method, url, data) => { calls.push([method, url, JSON.parse(data)]); return [200, collection([JSON.parse(data)])]; };
const editorOf = (page, selector) => page.$(selector).find('.CodeMirror')[0].CodeMirror;

test('an article\'s content is edited in its split editor\'s modal, gets a link from the picker, and Save puts it', () => {
    const calls = [];
    const page = open('articleEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', ContentType: 1, Content: 'Orders arrive by queue.' }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=0/).respond(collection([{ ArticleId: 9, Title: 'Returns', Slug: 'returns' }]));
        $httpBackend.whenPUT('/api/Articles/4').respond(recorder(calls));
    });
    page.flush();
    const editor = editorOf(page, '.split-editor:has(#ArticleContent)');
    assert.equal(editor.getValue(), 'Orders arrive by queue.');
    page.act($ => $('.split-editor:has(#ArticleContent) button[title="Edit in a larger window"]').trigger('click'));
    assert.match(page.text('#SplitEditorModal .modal-title'), /Editing 'Order flow'/);
    page.act(() => editorOf(page, '#SplitEditorModal').setValue('Orders arrive by mail. '));
    page.act($ => $('#SplitEditorModal button:contains(Confirm)').trigger('click'));
    page.act(() => editor.execCommand('goDocEnd'));
    page.act($ => $('.split-editor:has(#ArticleContent) button[title="Insert Article Link"]').trigger('click'));
    page.act($ => $('#ArticleLinkPickerModal [ng-click^="useArticle"]').first().trigger('click'));
    page.act($ => $('button[ng-click="save()"]').first().trigger('click'));
    assert.deepEqual(calls.map(c => c[2].Content), ['Orders arrive by mail. [Returns]({nda}/returns)']);
});

test('a profile-based article\'s Markdown section gets a snippet from its Insert Snippet, which Save puts', () => {
    const calls = [];
    const page = open('articleEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', DocumentProfileId: 2 }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/Articles/4/Composite').respond(collection([{ Parts: [{ DocumentProfilePartId: 1, Kind: 0, Name: 'Intro', Content: 'Orders. ', ContentType: 1 }], DanglingParts: [] }]));
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=1/).respond(collection([{ ArticleId: 7, Title: 'Footer', Slug: 'footer' }]));
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=3/).respond(collection([{ ArticleId: 2, Title: 'Integration profile' }]));
        $httpBackend.whenPUT(/^\/api\/Articles\/4/).respond(recorder(calls));
    });
    page.flush();
    page.act($ => $('.profile-composite-part button[title="Insert Snippet"]').first().trigger('click'));
    page.act($ => $('#SnippetPickerModal [ng-click^="useArticle"]').first().trigger('click'));
    page.act($ => $('button[ng-click="save()"]').first().trigger('click'));
    assert.deepEqual(calls.map(c => c[1]), ['/api/Articles/4', '/api/Articles/4/Composite']);
    assert.equal(calls[1][2].ContentParts[0].Content, 'Orders. {nds}/footer');
});

test('a stylesheet\'s split editor opens its edit modal, whose Confirm puts the template that Save sends', () => {
    const saved = [];
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Order', TemplateType: 0, Template: '<xsl:stylesheet/>' }]));
        $httpBackend.whenPOST(/^\/Admin\/StylesheetPreviewXslt/).respond(200, '');
        $httpBackend.whenPUT('/api/Stylesheets/3').respond(recorder(saved));
    });
    page.flush();
    assert.equal(editorOf(page, 'form .split-editor').getValue(), '<xsl:stylesheet/>');
    page.act($ => $('form .split-editor button[title="Edit in a larger window"]').trigger('click'));
    assert.equal(page.$('#previewStylesheet').val(), '<xsl:stylesheet/>');
    page.act($ => { $('#previewStylesheet').val('<xsl:stylesheet version="1.0"/>').trigger('input'); $('button:contains(Confirm and close)').trigger('click'); });
    assert.equal(editorOf(page, 'form .split-editor').getValue(), '<xsl:stylesheet version="1.0"/>');
    page.act($ => $('button[ng-click="save()"]').first().trigger('click'));
    assert.deepEqual(saved.map(c => c[2].Template), ['<xsl:stylesheet version="1.0"/>']);
});

test('a profile\'s Snippet part\'s New Snippet (off without a name) posts the Snippet and selects it in the part', () => {
    const calls = [];
    const page = open('documentProfileEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Runbook', Slug: 'runbook', DocumentType: 3 }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/Articles/4/Parts').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=1/).respond(collection([]));
        $httpBackend.whenGET('/api/Articles/GeneratedSections').respond(collection([]));
        $httpBackend.whenPOST('/api/Articles').respond((method, url, data) => { calls.push(JSON.parse(data)); return [200, collection([{ ArticleId: 8, Title: 'Order footer' }])]; });
    });
    page.flush();
    page.act($ => $('button:contains("Snippet Part")').trigger('click'));
    page.act($ => $('button[aria-label="New Snippet"]').trigger('click'));
    assert.ok(page.$('#NewSnippetModal').hasClass('show'));
    assert.ok(page.$('#NewSnippetModal button:contains(Create)').prop('disabled'));
    page.act($ => $('#NewSnippetModalName').val('Order footer').trigger('input'));
    page.act($ => $('#NewSnippetModal button:contains(Create)').trigger('click'));
    assert.deepEqual(calls, [{ Title: 'Order footer', Slug: 'order-footer', DocumentType: 1, ContentType: 1 }]);
    const scope = page.window.angular.element(page.$('[ng-controller=articleController]')).scope();
    assert.equal(scope.documentProfileDesigner.parts[0].snippetArticleId, 8);
    assert.ok(!page.$('#NewSnippetModal').hasClass('show'));
});

test('an article\'s custom metadata preview lists its values', () => {
    const page = open('articleEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', ContentType: 1, CustomMetaDatas: [
            { CustomMetaDataId: 7, Name: 'Cost centre', DataType: 0, CustomValues: [{ Value: 'CC-200' }] },
            { CustomMetaDataId: 9, Name: 'Regions', DataType: 5, CustomValues: [{ Value: 'North' }, { Value: 'South' }] }] }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
    });
    page.flush();
    assert.equal(page.text('#article-preview-tab'), 'Cost centre CC-200 Regions North, South');
});
