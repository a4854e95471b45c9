const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// An Article's editor's Copy as Template and Edit selection, a profile part's snippet picker, the
// resource details' custom metadata card.
// The article editor on Article 4 (data added), counting its loads.
const article = (answer, data) => {
    const loads = [];
    const page = open('articleLinkedItems', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(() => { loads.push(4); return [200, collection([Object.assign({ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', ContentType: 1 }, data)])]; });
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        answer($httpBackend);
    });
    return Object.assign(page, { loads });
};

test('an Article\'s Clone menu\'s Copy as Template asks the Template\'s name and copies it as a Template', () => {
    const posts = [];
    const page = article($httpBackend => $httpBackend.whenPOST(/^\/api\/Articles\/4\/Duplicate/).respond((method, url, data) => { posts.push([url, JSON.parse(data)]); return [200, collection([{ ArticleId: 9, DocumentType: 2 }])]; }));
    page.flush();
    page.act($ => $('a:contains(Copy as Template)').trigger('click'));
    assert.ok(page.$('#CopyAsTemplateModal').hasClass('show'));
    page.act($ => $('#CopyAsTemplateModalName').val('Order flow template').trigger('input'));
    page.act($ => $('#CopyAsTemplateModal button:contains(Duplicate)').trigger('click'));
    assert.deepEqual(posts, [['/api/Articles/4/Duplicate?targetDocumentType=2', { Name: 'Order flow template' }]]);
});

test('a profile\'s Snippet part\'s picker shows the chosen Snippet\'s name, and New Snippet\'s', () => {
    const page = open('documentProfileEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Runbook', Slug: 'runbook', DocumentType: 3 }]));
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/Articles/4/Parts').respond(collection([{ DocumentProfilePartId: 1, Kind: 1, Name: '', SnippetArticleId: 7 }]));
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=1/).respond(collection([{ ArticleId: 7, Title: 'Header' }]));
        $httpBackend.whenGET('/api/Articles/GeneratedSections').respond(collection([]));
        $httpBackend.whenPOST('/api/Articles').respond(collection([{ ArticleId: 8, Title: 'Order footer' }]));
    });
    page.flush();
    assert.equal(page.text('#ProfilePartSnippet-0 .ui-select-match-text'), 'Header');
    page.act($ => $('button[aria-label="New Snippet"]').first().trigger('click'));
    page.act($ => $('#NewSnippetModalName').val('Order footer').trigger('input'));
    page.act($ => $('#NewSnippetModal button:contains(Create)').trigger('click'));
    assert.equal(page.text('#ProfilePartSnippet-0 .ui-select-match-text'), 'Order footer');
});

test('a resource\'s custom metadata card shows its article\'s values', () => {
    const page = open('resourceDetails', $httpBackend => {
        $httpBackend.whenGET(/^\/Monitor\/Article\?/).respond('<h2>Order flow</h2>');
        $httpBackend.whenGET('/api/Articles/4?monitorViewId=1&resourceId=5').respond(collection([{ ArticleId: 4, Title: 'Order flow',
            CustomMetaDatas: [{ CustomMetaDataId: 7, Name: 'Cost centre', DataType: 0, CustomValues: [{ Value: 'CC-200' }] }] }]));
    });
    page.flush();
    const card = page.$('.card:has(.custom-metadatas)');
    assert.ok(!card.hasClass('ng-hide'));
    assert.equal(page.text(card.find('dl')), 'Cost centre CC-200');
});

test('an Integration Article\'s Edit selection opens the route picker on its routes, saves those ticked and loads it again', () => {
    const puts = [];
    const page = article($httpBackend => {
        $httpBackend.whenGET('/api/C4/BizTalk/articles/4/selection').respond({ ArticleId: 4, LogAgentValueId: 5, Title: 'Order flow', SelectionTitle: 'Order flow', Routes: [{ Id: 'sp:SP_Orders', SubscriberName: 'SP_Orders' }] });
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond({ Total: 2, Skip: 0, Take: 50, Applications: [], EntryPoints: [], SubscriberTypes: [], Adapters: [], MessageTypes: [], Properties: [], Statuses: [], IntegrationKeys: [],
            Items: ['SP_Orders', 'SP_Erp'].map(name => ({ Id: 'sp:' + name, SubscriberName: name, SubscriberKind: 'SendPort', SubscriberApplicationName: 'Orders', IntegrationKey: 'INT0042', Status: 'Started', Sources: [], PublishedBy: [], ActivatingReceiveShapes: [], AlsoIn: [] })) });
        $httpBackend.whenPUT('/api/C4/BizTalk/articles/4/selection').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, { Runs: [], Refused: [] }]; });
    }, { GenerationSource: 'BizTalk', GenerationKey: 'gen:biztalk:Orders:integration:INT0042' });
    page.flush();
    assert.ok(!page.$('[data-testid="article-editor-biztalk-edit-selection"]').hasClass('ng-hide'));
    page.act($ => $('[data-testid="article-editor-biztalk-edit-selection"]').trigger('click'));
    page.act($ => $('#BizTalkRoutePickerModal tr[data-testid="biztalk-route-row"]:contains(SP_Erp) input').trigger('click'));
    page.act($ => $('[data-testid="biztalk-route-picker-confirm"]').trigger('click'));
    assert.deepEqual(puts, [{ RouteIds: ['sp:SP_Orders', 'sp:SP_Erp'], IntegrationKeyPattern: null }]);
    assert.equal(page.loads.length, 2);
});
