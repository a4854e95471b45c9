// Faults seen on use (a BPM service's event pages, the BPM search's modals, a new article's profile, the raw
// message editor, a component type's usage pages, the wizard's System pickers, a stylesheet's preview).
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

const later = () => new Promise(resolve => setTimeout(resolve, 10)); // the scripts' $timeout

// The BPM search page (BPM 2, its lane's service 3, Log View 1 whose events the user may view and resend), on the form
// given; the search finds service 3 with 30 events, a page of them as asked.
function bpmSearch(form, searches) {
    const events = Array.from({ length: 30 }, (e, i) => ({ EventId: 'e' + i, LogText: 'Order ' + i, LogDatabaseId: 1, MessageGuid: 'm' + i, NumberOfMessageBodies: 1 }));
    const page = open('bpmSearch', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/2').respond(collection([{ BPMId: 2, Name: 'Order to invoice', LogViews: [{ LogViewId: 1 }], Lanes: [{ Services: [{ ServiceId: 3 }] }] }]));
        $httpBackend.whenGET('/api/BPMs/2/LogViews').respond(collection([{ LogViewId: 1, Name: 'Orders' }]));
        $httpBackend.whenGET('/api/LogViews/1').respond(collection([{ LogViewId: 1, Name: 'Orders', GroupByFields: [], UserPermissions: [639, 640].map(t => ({ ObjectType: t, Permitted: true })) }]));
        $httpBackend.whenGET('/Log/FlowSearchForm/1?bpmId=2').respond(rendered(form));
        $httpBackend.whenGET(/^\/api\/(Services\/GetByServiceIds|Domains\/GetByDomainIds|Resources\/StatusByServiceIds)\?/).respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Search\/FlowSearch\?/).respond((method, url) => {
            const json = JSON.parse(new URL(url, 'http://localhost').searchParams.get('searchJson')), from = (json.Page - 1) * json.NumberOfItems;
            searches.push(json);
            return [200, collection([{ Service: { ServiceId: 3, Name: 'Order intake' }, Event: events[0], TotalNumberOfEvents: 30, Events: events.slice(from, from + json.NumberOfItems) }])];
        });
        $httpBackend.whenGET(/^\/Message\/View\?/).respond('<Order>0</Order>');
    }, window => { // the BPM is drawn (EJ2), measuring its texts where jsdom has no layout
        window.HTMLCanvasElement.prototype.getContext = () => new Proxy({ measureText: text => ({ width: 7 * String(text).length }) }, { get: (context, key) => key in context ? context[key] : () => { } });
        window.SVGElement.prototype.getBBox = function () { return { x: 0, y: 0, width: 7 * this.textContent.length, height: 14 }; };
    });
    page.flush();
    page.act(() => page.submit('.bpm-search-form'));
    return page;
}

test('an expanded BPM service shows its first page of events at the pager\'s size', () => {
    const searches = [];
    const page = bpmSearch('bpmSearchForm', searches);
    page.act($ => $('tr.expandService_3').trigger('click'));
    assert.equal(page.$('tr[ng-repeat^="event in row.Events"]').length, 25);
    assert.deepEqual([searches[1].Page, searches[1].NumberOfItems], [1, 25]);
});

test('the BPM search\'s View message body and Resend open their modals', () => {
    const page = bpmSearch('faultsBpmSearchForm', []);
    page.act($ => $('.bpm-log-view a:contains(View message body)').first().trigger('click'));
    assert.ok(page.$('#ViewRawMessageModal').hasClass('show'));
    assert.equal(page.$('#ViewRawMessageModal .CodeMirror')[0].CodeMirror.getValue(), '<Order>0</Order>');
    page.act($ => $('#ViewRawMessageModal').modal('hide'));
    page.act($ => $('.bpm-log-view a:contains(Resend)').first().trigger('click'));
    assert.ok(page.$('#ResendMessageModal').hasClass('show'));
});

test('a new article with a Document Profile shows the profile and its sections', () => {
    const page = open('faultsNewProfileArticle', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Articles\?documentType=3&/).respond(collection([{ ArticleId: 31, Title: 'Integration profile' }]));
        $httpBackend.whenGET('/api/Articles/31/Parts').respond(collection([{ DocumentProfilePartId: 5, Kind: 0, Name: 'Overview', IsMasterContentPart: true }]));
        $httpBackend.whenGET(/./).respond(collection([]));
    });
    page.flush();
    assert.equal(page.text('[ng-model="documentProfile.selectedProfileId"] .ui-select-match-text'), 'Integration profile');
    assert.match(page.text('[ng-show="isProfileBasedArticle()"] [ng-repeat^="block in compositeEditor.parts"]'), /^Overview/);
});

test('the raw message editor is measured once it shows the body', async () => {
    const refreshed = [];
    const page = open('rawLogView', $httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('rawFlowSearch'));
        $httpBackend.whenGET(/^\/Message\/View\?/).respond('<Order>4711</Order>');
    }, window => {
        const refresh = window.CodeMirror.prototype.refresh;
        window.CodeMirror.prototype.refresh = function () { refreshed.push([this.getValue(), window.jQuery(this.getWrapperElement()).closest('.ng-hide').length]); return refresh.apply(this, arguments); };
    });
    page.act($ => page.submit('#FlowSearchForm'));
    page.act($ => $('#FlowSearchResult a:contains(View message body)').first().trigger('click'));
    await later();
    assert.deepEqual(refreshed.pop(), ['<Order>4711</Order>', 0]);
});

test('a component type\'s usage list is shown a page at a time', () => {
    const rows = Array.from({ length: 30 }, (r, i) => ({ C4DiagramId: 5, DiagramName: 'Order containers', DiagramState: 1, C4DiagramSetId: 3, ElementId: i, ElementKind: 'Node', ElementName: 'Queue ' + i }));
    const page = open('componentTypeAllRights', $httpBackend => {
        $httpBackend.whenGET('/api/C4ComponentTypes/1').respond(collection([{ TypeId: 1, Name: 'Message queue' }]));
        $httpBackend.whenGET('/api/C4ComponentTypes/1/Usage').respond(collection(rows));
    });
    page.flush();
    const shown = () => page.$('[data-testid="componenttype-usage-row"]').length;
    assert.deepEqual([page.text('[data-testid="componenttype-usage-count"]'), shown(), page.text('[data-testid="componenttype-usage-pager"] [data-testid="pager-page"]')], ['30', 25, 'Page 1 of 2']);
    page.act($ => $('[data-testid="componenttype-usage-pager"] [data-testid="pager-next"]').trigger('click'));
    assert.equal(shown(), 5);
});

test('a System picker of the BizTalk wizard lists the Systems again when it opens, unfiltered by an earlier search', async () => {
    const page = open('bizTalkC4DiagramSets', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Systems\?/).respond((method, url) => [200, collection(/filter=ERP/.test(url) ? [{ SystemId: 2, Name: 'ERP' }] : [{ SystemId: 2, Name: 'ERP' }, { SystemId: 3, Name: 'Webshop' }])]);
        $httpBackend.whenGET(/^\/api\/(C4DiagramSets|Roles|MonitorAgents|Integrations)\?/).respond(collection([]));
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments').respond([{ LogAgentValueId: 5, EnvironmentDisplayName: 'Production' }]);
        $httpBackend.whenGET('/api/C4/BizTalk/Discovery/environments/5/applications').respond([{ Name: 'Orders' }]);
        $httpBackend.whenGET('/api/C4/BizTalk/articles/environments/5/application-systems').respond([]);
        $httpBackend.whenGET(/^\/api\/C4\/BizTalk\/Discovery\/environments\/5\/external-parties\?/).respond([]);
    });
    page.flush();
    page.act($ => $('#BizTalkC4WizardModal').modal('show'));
    const wizard = page.$('#BizTalkC4WizardModal'), next = () => page.act(() => wizard.find('.modal-footer button:contains(Next)').trigger('click'));
    next();
    page.act(() => wizard.find('button[ng-repeat^="app in filteredApplications"]:contains(Orders)').trigger('click'));
    next();
    const systems = page.window.angular.element(wizard[0]).scope().selectDirectorScopeSystems;
    page.act(() => systems.load({ search: 'ERP' })); // another picker's search
    page.act(() => wizard.find('.ui-select-container[ng-model="plan.SelectedSystem"] .ui-select-toggle').trigger('click'));
    await later();
    page.flush();
    assert.deepEqual(systems.values.map(s => s.Name), ['ERP', 'Webshop']);
});

test('a stylesheet\'s preview shows the answer to the latest keystroke', () => {
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Invoice', TemplateType: 1, Template: 'Invoice {{ Id }}' }]));
        $httpBackend.whenPOST(/^\/Admin\/StylesheetPreviewLiquid/).respond((method, url, data) => [200, '<i>' + JSON.parse(data)[0] + '</i>']);
    });
    page.flush();
    page.act($ => $('#EditStylesheetModal').modal('show'));
    for (const template of ['Invoice {{ Id }} for', 'Invoice {{ Id }} for {{ Customer }}']) page.$('#previewStylesheet').val(template).trigger('input');
    page.$httpBackend.flush(1, 1); // the answer to the latest first,
    page.$httpBackend.flush(1); // then the earlier one
    assert.equal(page.text('#previewOutputModal'), 'Invoice {{ Id }} for {{ Customer }}');
});
