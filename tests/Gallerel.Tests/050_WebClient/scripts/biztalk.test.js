const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// What the Web API's BizTalk routes answer: plain JSON, an error as Collection+JSON.
const failure = message => ({ Collection: { Error: { Message: message } } });

test('an end point\'s Document this port generates its Building Block, Document the integration shows the refusal', () => {
    const posts = [];
    const page = open('bizTalkEndPoint', $httpBackend => {
        $httpBackend.whenGET('/api/EndPoints/2').respond(collection([{ EndPointId: 2, Name: 'ReceiveOrders' }]));
        $httpBackend.whenGET('/api/EndPoints/2/c4usage').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/EndPoints\/2\/LogPoints\?/).respond(collection([]));
        $httpBackend.whenGET('/api/C4/BizTalk/articles/endpoints/2/context').respond({ EndPointId: 2, EndPointName: 'ReceiveOrders', LogAgentValueId: 5, BuildingBlock: 'rp:ReceiveOrders', Applications: ['Orders'], Routes: [{ Id: 'r1' }] });
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/generate').respond((method, url, data) => {
            posts.push(JSON.parse(data));
            return posts.length === 1 ? [200, { Documents: [{ Title: 'ReceiveOrders', ArticleId: 12, Outcome: 'Created' }] }] : [400, failure('No route of this End Point is documented by an Integration Article.')];
        });
    });
    page.flush();
    page.act($ => $('[data-testid="endpoint-document-port"]').trigger('click'));
    assert.deepEqual(posts[0], { LogAgentValueId: 5, BizTalkApplicationNames: ['Orders'], Articles: { ExistingArticlesMode: 'Update', OrchestrationDesign: 'Odx', BuildingBlocks: ['rp:ReceiveOrders'], BindEndPoints: true } });
    assert.equal(page.$('[data-testid="endpoint-article-outcome"] a').attr('href'), '/Repository/Article/12');
    assert.equal(page.text('[data-testid="endpoint-article-outcome"]'), 'ReceiveOrders ReceiveOrders Created');

    page.act($ => $('[data-testid="endpoint-document-in-article"]').trigger('click'));
    assert.deepEqual(posts[1].Articles.IntegrationArticles, [{ Title: 'ReceiveOrders', RouteIds: ['r1'] }]);
    assert.ok(page.$('[data-testid="endpoint-article-outcome"]').hasClass('ng-hide'));
    assert.equal(page.text('[data-testid="endpoint-article-error"]'), 'No route of this End Point is documented by an Integration Article.');
});

test('a snippet\'s Refresh from BizTalk options, its stored ones changed, run the refresh, then the snippet loads again', () => {
    const posts = [];
    let loads = 0;
    const page = open('snippetEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(() => { loads++; return [200, collection([{ ArticleId: 4, Title: 'Order header', DocumentType: 1, GenerationSource: 'BizTalk' }])]; });
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenGET('/api/C4/BizTalk/articles/4/options').respond({ ArticleId: 4, DocumentKind: 'BizTalk Building Block', IncludePipelineStages: true, IncludeConfiguration: false, FollowTransportLoopbacks: false, OrchestrationDesign: 'None' });
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/refresh').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, { Runs: [], Refused: [] }]; });
    });
    page.flush();
    page.act($ => $('[data-testid="article-editor-biztalk-refresh-options"]').trigger('click'));
    assert.ok(page.$('#BizTalkRefreshOptionsModal').hasClass('show'));
    page.act($ => $('[data-testid="biztalk-refresh-options-stages"]').trigger('click'));
    page.act($ => $('[data-testid="biztalk-refresh-options-run"]').trigger('click'));
    assert.deepEqual(posts, [{ ArticleIds: [4], Options: { IncludePipelineStages: false, IncludeConfiguration: false, FollowTransportLoopbacks: false, OrchestrationDesign: 'None' }, BizTalkMonitorAgentId: null }]);
    assert.equal(loads, 2);
    assert.ok(!page.$('#BizTalkRefreshOptionsModal').hasClass('show'));
});

// The wizard's calls: one environment and its applications; Generate's bodies go to posts, answered in turn.
const answerWizard = (posts, answers) => $httpBackend => {
    $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments').respond([{ LogAgentValueId: 5, EnvironmentDisplayName: 'Production', MgmtServerName: 'BTS01', MgmtDatabaseName: 'BizTalkMgmtDb' }]);
    $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments/5/applications').respond([{ Name: 'Orders', ReceivePortCount: 2 }, { Name: 'Invoices', ReceivePortCount: 1 }]);
    $httpBackend.whenPOST('/api/C4/BizTalk/generate').respond((method, url, data) => { posts.push(JSON.parse(data)); return answers[posts.length - 1]; });
};
// Through the wizard's steps: the one environment is chosen at once (Options), then Applications, Orders, Diagram Types, Confirm, Generate.
function runWizard(page) {
    const wizard = page.$('#BizTalkC4WizardModal');
    const next = () => page.act(() => wizard.find('.modal-footer button:contains(Next)').trigger('click'));
    assert.equal(page.text('[data-testid="biztalk-wizard-step-options"] a.btn-success'), '2');
    next();
    page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Orders)').trigger('click'));
    next();
    next();
    page.act(() => wizard.find('.modal-footer button:contains(Generate)').trigger('click'));
    return wizard;
}
const generated = [200, { DiagramSetId: 3, DiagramsCreated: 3, DiagramsGenerated: true, RedirectUrl: '/Repository/C4DiagramSetDetail/3', Warnings: [] }];

test('the Generate from BizTalk wizard generates the applications picked, a set of that name is added to on request, a set\'s page generates into it', () => {
    const posts = [];
    const page = open('bizTalkC4DiagramSets', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\/|^\/api\/Roles\?/).respond((method, url) => [200, url[0] === '/' ? collection([]) : '']); // the set modal's role modal
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?/).respond(collection([]));
        answerWizard(posts, [[409, { Message: 'A Diagram Set named so exists.', ExistingDiagramSetId: 3 }], generated])($httpBackend);
    });
    page.flush();
    page.act($ => $('#BizTalkC4WizardModal').modal('show'));
    const wizard = runWizard(page);
    const sent = posts[0];
    assert.deepEqual([sent.LogAgentValueId, sent.BizTalkApplicationNames, sent.DiagramTypesToGenerate, sent.DiagramSetName, sent.GenerateArticles, sent.ConflictResolution], [5, ['Orders'], [1, 2, 3], 'Production - Orders', false, undefined]);
    assert.match(page.text('[data-testid="biztalk-wizard-conflict-alert"]'), /A Diagram Set named so exists\. Existing Diagram Set ID: 3/);

    page.act(() => wizard.find('[data-testid="biztalk-wizard-conflict-alert"] button:contains(Add to Existing Set)').trigger('click'));
    assert.deepEqual([posts[1].ConflictResolution, posts[1].ExistingDiagramSetId], ['update', 3]);
    assert.match(page.text('[data-testid="biztalk-wizard-generation-result"]'), /Successfully created 3 diagram\(s\) in Diagram Set #3/);
    assert.ok(wizard.find('[data-testid="biztalk-wizard-conflict-alert"]').hasClass('ng-hide'));

    const setPosts = [];
    const set = open('bizTalkC4DiagramSet', $httpBackend => {
        $httpBackend.whenGET(/^permissions-table\//).respond(200, '');
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([])); // the role modal of the set's Edit
        $httpBackend.whenGET('/api/C4DiagramSets/1').respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }]));
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?/).respond(collection([]));
        answerWizard(setPosts, [generated])($httpBackend);
    });
    set.flush();
    set.act($ => $('button:contains(From BizTalk Application)').trigger('click'));
    runWizard(set);
    assert.deepEqual([setPosts[0].DiagramSetName, setPosts[0].ConflictResolution, setPosts[0].ExistingDiagramSetId], ['Order platform', 'update', 1]);
});
