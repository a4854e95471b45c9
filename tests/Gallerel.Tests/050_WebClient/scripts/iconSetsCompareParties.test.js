// The icon picker's Font Awesome and Mermaid sets, an article compare's side by side panes, the
// BizTalk wizard's external parties and Quick Add System.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered, answered } = require('./page');

test('the icon picker lists the Font Awesome and Mermaid sets by category and hands back the icon picked', () => {
    const posts = [];
    const page = open('componentTypesAllRights', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/C4ComponentTypes\?/).respond(collection([]));
        $httpBackend.whenGET('/Admin/ComponentTypeEditForm').respond(rendered('componentTypeEditForm'));
        $httpBackend.whenGET('/api/icons/custom').respond(collection([]));
        $httpBackend.whenGET('/lib/icons/fontawesome.json').respond(answered('fontawesome.json'));
        $httpBackend.whenGET('/lib/icons/mermaid.json').respond(answered('mermaid.json'));
        $httpBackend.whenPOST('/api/C4ComponentTypes').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    const picker = page.$('#IconPickerComponentType');
    const pick = (group, category, tile) => {
        page.act($ => $('button:contains(New Type)').trigger('click'));
        page.act($ => { $('#typeName').val(tile).trigger('input'); $('#chooseIconButton').trigger('click'); });
        page.act(() => picker.find(`button:contains(${group})`).first().trigger('click'));
        page.act(() => picker.find(`[data-category-key="${category}"]`).trigger('click'));
        const item = picker.find(`.icon-picker-item[title^="${tile} ("]`), shown = item.find('img').attr('src') || item.find('i').attr('class');
        page.act(() => item.trigger('click'));
        page.act(() => { picker.find('button:contains(Use)').trigger('click'); page.$('.component-type-edit-overlay button:contains(Create)').trigger('click'); });
        return shown;
    };
    assert.equal(pick('Font Awesome', 'fontawesome:users-people', 'User'), 'fas fa-user fa-2x');
    assert.match(pick('Mermaid', 'mermaid:architecture', 'database'), /^data:image\/svg\+xml;base64,/);
    assert.deepEqual(posts.map(p => [p.Name, p.IconSource, p.IconReference]), [['User', 1, 'fas fa-user'], ['database', 4, 'icons/mermaid/architecture/database.svg']]);
    // A search finds the icons of every set.
    page.act(() => picker.find('input[ng-model="searchQuery"]').val('github').trigger('input'));
    assert.deepEqual(picker.find('.icon-picker-item').map((i, e) => page.$(e).attr('title')).get(), ['GitHub (Brands)', 'Alternate GitHub (Brands)', 'Square Github (Brands)']);
});

test('an article compare\'s Side by side shows the two texts in CodeMirror\'s merge panes and their changed line', async () => {
    const page = open('allRightsArticles', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Articles\?/).respond(collection([{ ArticleId: 4, Title: 'Order flow', DocumentType: 0, IsDeleted: false }]));
        $httpBackend.whenGET('/api/Articles/Revisions/Counts?ids=4').respond(collection([{ ArticleId: 4, RevisionCount: 1 }]));
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Content: 'Orders\narrive by queue.' }]));
        $httpBackend.whenGET('/api/Articles/4/Revisions').respond(collection([{ ArticleRevisionId: 12, ArticleId: 4, RevisionNumber: 2 }]));
        $httpBackend.whenGET('/api/Articles/4/Revisions/12').respond(collection([{ Revision: { ComposedContent: 'Orders\narrive by mail.' } }]));
    });
    page.flush();
    page.act($ => $('[data-testid="article-row-compare-4"]').trigger('click'));
    page.act($ => $('[data-testid="compare-view-side-by-side"]').trigger('click'));
    await new Promise(resolve => setTimeout(resolve, 50)); // drawn once shown
    const panes = page.window.angular.element(page.$('#ArticleCompareModal [n-merge-view]')).isolateScope().api;
    assert.deepEqual([panes.leftOriginal().getValue(), panes.editor().getValue()], ['Orders\narrive by mail.', 'Orders\narrive by queue.']);
    assert.equal(page.$('#ArticleCompareModal .CodeMirror-merge-pane').length, 2);
    assert.deepEqual(panes.leftChunks(), [{ origFrom: 1, origTo: 2, editFrom: 1, editTo: 2 }]); // the second line changed
    page.window.close(); // and the merge view's resize check with it
});

// The wizard on the Diagram Sets page of a user who may also change Systems (Quick Add System), through to Grounding
// (Orders and Invoices picked); its calls, and Generate's body in posts.
function toGrounding(answer) {
    const posts = [];
    const page = open('c4SetsAllRights', $httpBackend => {
        answer($httpBackend, posts);
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?|^\/api\/(MonitorAgents|Integrations|Roles|Systems)\?/).respond(collection([]));
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments').respond([{ LogAgentValueId: 5, EnvironmentDisplayName: 'Production', MgmtServerName: 'BTS01', MgmtDatabaseName: 'BizTalkMgmtDb' }]);
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments/5/applications').respond([{ Name: 'Orders' }, { Name: 'Invoices' }]);
        $httpBackend.whenGET('/api/C4/BizTalk/articles/environments/5/application-systems').respond([{ ApplicationName: 'Orders', SystemId: 7, SystemName: 'Order platform' }, { ApplicationName: 'Invoices', SystemId: 8, SystemName: 'Billing' }]);
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments/5/external-parties?applications=Orders&applications=Invoices').respond([
            { PartyKey: 'file:erp', Label: '\\\\erp01\\drop', Transport: 'FILE', Direction: 'Inbound', GroupKey: 'host:erp01', GroupLabel: 'erp01', Members: [{ ApplicationName: 'Orders', Name: 'RL_Orders' }], SuggestedSystemId: 3, SuggestedSystemDisplayName: 'ERP' },
            { PartyKey: 'sb:bank', Label: 'bank.servicebus', Transport: 'SB', Direction: 'Outbound', GroupKey: 'ns:bank', GroupLabel: 'bank', Members: [{ ApplicationName: 'Invoices', Name: 'SP_Pay' }], SuggestedSystemName: 'Bank' },
            { PartyKey: 'file:d', Label: 'D:\\out', Transport: 'FILE', Direction: 'Outbound', GroupKey: 'local:d', GroupLabel: 'Local file system (D:)', Members: [{ ApplicationName: 'Invoices', Name: 'SP_Archive' }] }]);
        $httpBackend.whenPOST('/api/C4/BizTalk/generate').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, { DiagramSetId: 3, DiagramsCreated: 3, DiagramsGenerated: true, Warnings: [] }]; });
    });
    page.flush();
    page.act($ => $('#BizTalkC4WizardModal').modal('show'));
    const wizard = page.$('#BizTalkC4WizardModal');
    const next = () => page.act(() => wizard.find('.modal-footer button:contains(Next)').trigger('click'));
    next();
    page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Orders)').trigger('click'));
    page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Invoices)').trigger('click'));
    next();
    const party = label => wizard.find(`[data-testid="biztalk-wizard-external-party"]:contains(${label})`);
    // A party's System picker, searched for a name it did not find: its Quick Add System.
    const quickAdd = (label, name) => {
        page.window.angular.element(party(label).find('[data-testid="biztalk-wizard-external-party-system"]')).controller('uiSelect').search = name;
        page.act(() => party(label).find('[data-testid="biztalk-wizard-external-party-system-quick-add"] button').trigger('click'));
    };
    return { page, wizard, next, posts, party, quickAdd };
}

test('the wizard\'s external parties: one bound as suggested, one bound to a System Quick Add created, one left unbound, sent with Generate', () => {
    const { page, wizard, next, posts, party, quickAdd } = toGrounding(($httpBackend, posts) =>
        $httpBackend.whenPOST('/api/Systems').respond((method, url, data) => { posts.push(JSON.parse(data)); return [200, collection([{ SystemId: 12, Name: 'Bank' }])]; }));
    assert.deepEqual(wizard.find('[data-testid="biztalk-wizard-external-party-group"] h6').map((i, e) => page.$(e).text().replace(/\s+/g, ' ').trim()).get(), ['FILEerp01', 'SBbank', 'FILELocal file system (D:)']);
    assert.equal(page.text('[data-testid="biztalk-wizard-external-parties-summary"]'), '1 bound 0 new 2 unbound');
    page.act(() => wizard.find('[data-testid="biztalk-wizard-external-party-group-toggle"]:contains(bank)').trigger('click'));
    quickAdd('bank.servicebus', ' Bank ');
    assert.equal(party('bank.servicebus').find('[data-testid="biztalk-wizard-external-party-status"] > span').text(), 'Bound to Bank');
    page.act(() => wizard.find('[data-testid="biztalk-wizard-external-parties-filter-unbound"]').trigger('click'));
    assert.deepEqual(wizard.find('[data-testid="biztalk-wizard-external-party-group"]:not(.ng-hide) h6').map((i, e) => page.$(e).text().replace(/\s+/g, ' ').trim()).get(), ['FILELocal file system (D:)']);
    next();
    next();
    assert.match(page.text('#BizTalkC4WizardModal'), /2 bound, 0 new, 1 unbound/);
    page.act(() => wizard.find('.modal-footer button:contains(Generate)').trigger('click'));
    assert.deepEqual(posts[0], { Name: 'Bank' });
    assert.deepEqual(posts[1].ExternalPartyGroundings, [{ PartyKey: 'file:erp', Mode: 'BindExisting', SystemId: 3, SystemName: 'ERP' },
        { PartyKey: 'sb:bank', Mode: 'BindExisting', SystemId: 12, SystemName: 'Bank' }, { PartyKey: 'file:d', Mode: 'Unbound', SystemId: null, SystemName: null }]);
});

test('a Quick Add System whose name an archived System holds is refused by the Web API, says why, and the party stays unbound', () => {
    const { page, quickAdd } = toGrounding($httpBackend =>
        $httpBackend.whenPOST('/api/Systems').respond(400, { Collection: { Error: { Message: 'System name already in use on another System' } } }));
    quickAdd('SP_Archive', 'Legacy Bank');
    assert.equal(page.text('[data-testid="biztalk-wizard-external-parties-error"]'), 'Quick Add System: System name already in use on another System');
    assert.equal(page.text('[data-testid="biztalk-wizard-external-parties-summary"]'), '1 bound 0 new 2 unbound');
});
