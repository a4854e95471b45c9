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
    $httpBackend.whenGET(/^\/api\/(MonitorAgents|Integrations|Systems)\?/).respond(collection([]));
    $httpBackend.whenGET('/api/C4/BizTalk/articles/environments/5/application-systems').respond([]);
    $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/external-parties\?/).respond([]);
    $httpBackend.whenPOST('/api/C4/BizTalk/generate').respond((method, url, data) => { posts.push(JSON.parse(data)); return answers[posts.length - 1]; });
};
// Through the wizard's steps: the one environment is chosen at once (Options), then Applications, Orders, Grounding, Diagram Types, Confirm, Generate.
function runWizard(page) {
    const wizard = page.$('#BizTalkC4WizardModal');
    const next = () => page.act(() => wizard.find('.modal-footer button:contains(Next)').trigger('click'));
    assert.equal(page.text('[data-testid="biztalk-wizard-step-options"] a.btn-success'), '2');
    next();
    page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Orders)').trigger('click'));
    next();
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
        $httpBackend.whenGET(/^\/api\/C4Diagrams\?|^\/api\/C4DiagramSets\?/).respond(collection([])); // the set's diagrams, the wizard's set selector
        answerWizard(setPosts, [generated])($httpBackend);
    });
    set.flush();
    set.act($ => $('button:contains(From BizTalk Application)').trigger('click'));
    runWizard(set);
    assert.deepEqual([setPosts[0].DiagramSetName, setPosts[0].ConflictResolution, setPosts[0].ExistingDiagramSetId], ['Order platform', 'update', 1]);
});

// What a refresh or a selection update regenerated, and an Integration Article's selection.
const refreshed = [200, { Runs: [{ Documents: [{ Title: 'INT0042: Orders', ArticleId: 12, Outcome: 'Updated' }] }], Refused: [] }];
const selection = { ArticleId: 12, LogAgentValueId: 5, Title: 'INT0042: Orders', SelectionTitle: 'INT0042: Orders', Routes: [{ Id: 'sp:SP_Orders', SubscriberName: 'SP_Orders' }, { Id: 'sp:SP_Audit', SubscriberName: 'SP_Audit' }] };
const route = (id, name, alsoIn) => ({ Id: id, SubscriberName: name, SubscriberKind: 'SendPort', SubscriberApplicationName: 'Orders', IntegrationKey: 'INT0042', Status: 'Started', FilterText: 'BTS.ReceivePortName == RP_Orders', Sources: [], PublishedBy: [], ActivatingReceiveShapes: [], AlsoIn: alsoIn || [] });
const routes = { Total: 3, Skip: 0, Take: 50, Items: [route('sp:SP_Orders', 'SP_Orders', [{ ArticleId: 12, Title: 'INT0042: Orders' }]), route('sp:SP_Audit', 'SP_Audit'), route('sp:SP_Erp', 'SP_Erp')],
    Applications: [{ Value: 'Orders', Count: 3 }], EntryPoints: [], SubscriberTypes: [], Adapters: [], MessageTypes: [], Properties: [], Statuses: [], IntegrationKeys: [{ Value: 'INT0042', Count: 3 }] };
// The Integration Articles linked to integration 1.
const linked = $httpBackend => {
    $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=Integration').respond(collection([{ ArticleId: 12, EntityId: 1 }]));
    $httpBackend.whenPOST('/api/C4/BizTalk/articles/select').respond([selection]);
};
const check = (page, name) => page.act(() => page.$(`#BizTalkRoutePickerModal tr[data-testid="biztalk-route-row"]:contains(${name}) input`).trigger('click'));

test('the Integrations list\'s Refresh from BizTalk, on a row with linked Articles, regenerates its Integration Article', () => {
    const posts = [];
    const page = open('bizTalkIntegrations', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Integrations\?/).respond(collection([{ IntegrationId: 1, Name: 'Order flow' }, { IntegrationId: 2, Name: 'Payroll' }]));
        $httpBackend.whenGET('/api/Articles/Links/Counts?entityIds=1,2&entityType=Integration').respond(collection([{ EntityId: 1, ArticleCount: 1 }]));
        linked($httpBackend);
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/refresh').respond((method, url, data) => { posts.push(JSON.parse(data)); return refreshed; });
    });
    page.flush();
    const refresh = page.$('[data-testid="integration-row-refresh-from-biztalk"]');
    assert.deepEqual(refresh.get().map(a => page.$(a).hasClass('ng-hide')), [false, true]);
    page.act(() => refresh.first().trigger('click'));
    assert.deepEqual(posts, [{ ArticleIds: [12], Options: null, BizTalkMonitorAgentId: null }]);
    assert.equal(page.text('[data-testid="integration-article-outcome"]'), 'INT0042: Orders INT0042: Orders Updated');
});

test('an integration\'s Edit BizTalk routes opens the route picker on its Integration Article\'s routes, Update saves those ticked', () => {
    const puts = [];
    const page = open('bizTalkIntegrationEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Integrations/1').respond(collection([{ IntegrationId: 1, Name: 'Order flow' }]));
        linked($httpBackend);
        $httpBackend.whenGET('/api/Articles/Links?entityId=1&entityType=3').respond(collection([])); // the documentation card
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond(routes);
        $httpBackend.whenPUT('/api/C4/BizTalk/articles/12/selection').respond((method, url, data) => { puts.push(JSON.parse(data)); return refreshed; });
    });
    page.flush();
    page.act($ => $('[data-testid="integration-edit-biztalk-routes"]').trigger('click'));
    assert.ok(page.$('#BizTalkRoutePickerModal').hasClass('show'));
    check(page, 'SP_Audit');
    check(page, 'SP_Erp');
    assert.equal(page.text('[data-testid="biztalk-route-picker-editing-summary"]'), 'Update 1 added, 1 removed, 1 kept.');
    page.act($ => $('[data-testid="biztalk-route-picker-confirm"]').trigger('click'));
    assert.deepEqual(puts, [{ RouteIds: ['sp:SP_Orders', 'sp:SP_Erp'], IntegrationKeyPattern: null }]);
    assert.equal(page.text('[data-testid="integration-article-outcome-message"]'), 'Updated');
});

// The wizard on the Diagram Sets page, Articles chosen, through to the Articles step (Orders picked); the suggestions of the pattern.
function toArticles(answer) {
    const calls = [];
    const page = open('bizTalkC4DiagramSets', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?/).respond(collection([]));
        answer($httpBackend, calls);
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([])); // the role modal of the set's Edit
        answerWizard(calls, [[200, { ...generated[1], Articles: { CorrelationId: 'run-1', Counts: {}, Documents: [], Warnings: [] } }]])($httpBackend);
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments/5/article-settings').respond({ DefaultIntegrationKeyPattern: '^(INT\\d+)', MaxArticlesPerRun: 10, Profiles: [], Applications: [] });
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\/suggestions/).respond({ PatternInvalid: false, RouteCount: 3, MatchedRouteCount: 2, Suggestions: [{ Key: 'INT0042', RouteIds: ['sp:SP_Orders', 'sp:SP_Audit'], Applications: ['Orders'] }] });
    });
    page.flush();
    page.act($ => $('#BizTalkC4WizardModal').modal('show'));
    const wizard = page.$('#BizTalkC4WizardModal');
    const next = () => page.act(() => wizard.find('.modal-footer button:contains(Next)').trigger('click'));
    page.act(() => wizard.find('[data-testid="biztalk-wizard-generate-articles"]').trigger('click'));
    next();
    page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Orders)').trigger('click'));
    next();
    return { page, wizard, next, calls };
}

test('the route picker defines the wizard\'s Integration Article: searched, sorted, narrowed, a title an Article has refused, the ticked routes created', () => {
    const { page, wizard, calls } = toArticles(($httpBackend, calls) => {
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/routes\?/).respond((method, url) => { calls.push(url.replace(/^.*\?/, '')); return [200, routes]; });
        $httpBackend.whenPOST(/^\/api\/C4\/BizTalk\/articles\/resolve\?logAgentValueId=5$/).respond((method, url, data) => JSON.parse(data).Titles[0] === 'INT0042: SP_Orders' ? [200, [{ Title: 'INT0042: SP_Orders', Selection: selection }]] : [200, []]);
    });
    page.act(() => wizard.find('[data-testid="biztalk-wizard-define-integration-article"]').trigger('click'));
    const picker = page.$('#BizTalkRoutePickerModal');
    assert.ok(picker.hasClass('show'));
    page.act(() => picker.find('input[type=search]').val('orders').trigger('input'));
    page.act(() => picker.find('[data-testid="biztalk-route-picker-sort-subscriber"]').trigger('click'));
    page.act(() => picker.find('[data-testid="biztalk-route-picker-facet-application"] button:contains(Orders)').first().trigger('click'));
    page.act(() => picker.find('[data-testid="biztalk-route-picker-only-mine"]').trigger('click'));
    page.act(() => picker.find('[data-testid="biztalk-route-picker-clear-filters"]').trigger('click'));
    assert.deepEqual(calls.slice(-5), ['skip=0&take=50&term=orders', 'skip=0&sortBy=subscriber&take=50&term=orders', 'application=Orders&skip=0&sortBy=subscriber&take=50&term=orders',
        'anyOfApplications=Orders&application=Orders&skip=0&sortBy=subscriber&take=50&term=orders', 'skip=0&sortBy=subscriber&take=50']);
    check(page, 'SP_Orders');
    assert.match(page.text('[data-testid="biztalk-route-picker-title-owned"]'), /INT0042: Orders already has this title/);
    assert.ok(picker.find('[data-testid="biztalk-route-picker-confirm"]').prop('disabled'));
    page.act(() => picker.find('[data-testid="biztalk-route-picker-title"]').val('Orders to ERP').trigger('input'));
    check(page, 'SP_Erp');
    page.act(() => picker.find('[data-testid="biztalk-route-picker-confirm"]').trigger('click'));
    assert.ok(!picker.hasClass('show'));
    assert.match(page.text('[data-testid="biztalk-wizard-articles-row"] td:first'), /^Orders to ERP/);
});

test('the wizard\'s steps: the pattern\'s suggestions accepted, the application\'s System and the Integration, Dynamic\'s runtime evidence, and the run\'s links', () => {
    const { page, wizard, next, calls } = toArticles($httpBackend => {
        $httpBackend.whenGET('/api/C4/BizTalk/articles/environments/5/application-systems').respond([{ ApplicationName: 'Orders', SystemId: 7, SystemName: 'Order platform' }]);
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/applications\/Orders\/recommendations\?includeRuntimeEvidence=true&maxEntries=\d+$/)
            .respond([{ DiagramType: 'Dynamic', IsSuitable: true, Reason: '12 tracked instances.' }]);
    });
    page.act(() => wizard.find('[data-testid="biztalk-wizard-accept-suggestions"]').trigger('click'));
    assert.equal(page.text('[data-testid="biztalk-wizard-accept-message"]'), '1 Integration Article(s) added.');
    next();
    assert.equal(page.text('[data-testid="biztalk-wizard-grounding-plan-status"]'), 'Bound to the System Order platform');
    assert.equal(wizard.find('[data-testid="biztalk-wizard-new-integration-name"]').val(), 'Production - Orders');
    next();
    page.act(() => wizard.find('[data-testid="biztalk-wizard-diagram-type-checkbox-dynamic"]').trigger('click'));
    page.act(() => wizard.find('[data-testid="biztalk-wizard-runtime-evidence-max-entries"]').val('100').trigger('input'));
    assert.ok(wizard.find('.modal-footer button:contains(Next)').prop('disabled'));
    page.act(() => wizard.find('[data-testid="biztalk-wizard-refresh-recommendations"]').trigger('click'));
    assert.equal(page.text('[data-testid="biztalk-wizard-diagram-type-reason-dynamic"]'), '12 tracked instances.');
    next();
    page.act(() => wizard.find('.modal-footer button:contains(Generate)').trigger('click'));
    const sent = calls[0];
    assert.deepEqual(sent.Articles.IntegrationArticles, [{ Title: 'INT0042', IntegrationKey: 'INT0042', IntegrationKeyPattern: null, RouteIds: ['sp:SP_Orders', 'sp:SP_Audit'], DocumentProfileId: null }]);
    assert.deepEqual([sent.ApplicationGroundings, sent.UpdateIntegrationLandscape, sent.TargetIntegrationName, sent.DiagramTypesToGenerate, sent.MaxEntries],
        [[{ BizTalkApplicationName: 'Orders', ScopeEntityType: 'System', ScopeEntityId: 7, ScopeEntityName: 'Order platform', CreateIfMissing: true }], true, 'Production - Orders', [1, 2, 3, 4], 100]);
    assert.equal(wizard.find('[data-testid="biztalk-wizard-articles-run-link"]').attr('href'), '/Repository/Articles?generationRun=run-1');
});

test('the Systems list\'s Document this application, on a System that stands for a BizTalk application, generates its Application Overview', () => {
    const posts = [];
    const page = open('bizTalkSystems', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Systems\?/).respond(collection([{ SystemId: 7, Name: 'Orders', IsDeleted: false }, { SystemId: 8, Name: 'ERP', IsDeleted: false }]));
        $httpBackend.whenGET('/api/C4/BizTalk/articles/systems/with-application?systemIds=7&systemIds=8').respond([7]);
        $httpBackend.whenGET('/api/C4/BizTalk/articles/systems/7/context').respond({ SystemId: 7, SystemName: 'Orders', Applications: [{ LogAgentValueId: 5, ApplicationName: 'Orders' }], UnreadEnvironments: [] });
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/generate').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, { Documents: [{ Title: 'Orders', ArticleId: 30, Outcome: 'Created' }] }]; });
    });
    page.flush();
    const items = page.$('[data-testid="system-row-document-application"]');
    assert.deepEqual(items.get().map(a => page.$(a).hasClass('ng-hide')), [false, true]);
    page.act(() => items.first().trigger('click'));
    assert.deepEqual(posts, [{ LogAgentValueId: 5, BizTalkApplicationNames: ['Orders'], Articles: { ApplicationOverviewArticles: true, ApplicationOverviewApplicationNames: ['Orders'], ExistingArticlesMode: 'Update', OrchestrationDesign: 'Odx' } }]);
    assert.equal(page.text('[data-testid="system-article-outcome"]'), 'Orders Orders Created');
});

test('the End Points list\'s Document this port, on a BizTalk port\'s row, generates its Building Block', () => {
    const posts = [];
    const page = open('bizTalkEndPoints', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/EndPoints\?/).respond(collection([{ EndPointId: 2, Name: 'ReceiveOrders', LogAgent: { LogAgentId: 1 }, EndPointType: { EndPointTypeId: 1 } }, { EndPointId: 3, Name: 'Orders queue', EndPointType: { EndPointTypeId: 9 } }]));
        $httpBackend.whenGET('/api/C4/BizTalk/articles/endpoints/2/context').respond({ EndPointId: 2, EndPointName: 'ReceiveOrders', LogAgentValueId: 5, BuildingBlock: 'rp:ReceiveOrders', Applications: ['Orders'], Routes: [] });
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/generate').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, { Documents: [{ Title: 'ReceiveOrders', ArticleId: 12, Outcome: 'Created' }] }]; });
    });
    page.flush();
    const items = page.$('[data-testid="endpoint-row-document-port"]');
    assert.deepEqual(items.get().map(a => page.$(a).hasClass('ng-hide')), [false, true]);
    page.act(() => items.first().trigger('click'));
    assert.deepEqual(posts.map(p => p.Articles.BuildingBlocks), [['rp:ReceiveOrders']]);
    assert.equal(page.text('[data-testid="endpoint-article-outcome"]'), 'ReceiveOrders ReceiveOrders Created');
});

test('a snippet\'s Refresh from BizTalk that the Web API refuses says why, and the snippet is not loaded again', () => {
    let loads = 0;
    const page = open('snippetEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(() => { loads++; return [200, collection([{ ArticleId: 4, Title: 'Order header', DocumentType: 1, GenerationSource: 'BizTalk' }])]; });
        $httpBackend.whenGET('/api/Articles/CustomMetaDatas').respond(collection([]));
        $httpBackend.whenPOST('/api/C4/BizTalk/articles/refresh').respond({ Runs: [], Refused: [{ ArticleId: 4, Title: 'Order header', Reason: 'Its port is gone from BizTalk.' }] });
    });
    page.flush();
    page.act($ => $('[data-testid="article-editor-biztalk-refresh"]').trigger('click'));
    assert.equal(page.text('.api-message'), 'Not refreshed: Order header: Its port is gone from BizTalk.');
    assert.equal(loads, 1);
});
