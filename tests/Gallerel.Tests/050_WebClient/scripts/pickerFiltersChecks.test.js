const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

// The picker modals' filters, the role's C4 Diagram Sets picker, a time interval's availability check.
const asking = (route, asked, answer) => $httpBackend => $httpBackend.whenGET(new RegExp('^/api/' + route + '\\?')).respond((method, url) => {
    asked.push(new URL(url, 'http://localhost').searchParams);
    return [200, collection(answer || [])];
});

test('the BPM designer\'s service picker sends its Direction and System, the article\'s application picker its Monitoring Agent', async () => {
    const services = [], applications = [];
    const bpm = open('bpmDesigner', $httpBackend => {
        asking('Services', services)($httpBackend);
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    bpm.flush();
    const picker = bpm.window.angular.element('[ng-controller="selectServiceModalController"]').scope();
    bpm.act(() => picker.selectServiceManager.open({ use: () => { } }));
    bpm.act($ => $('[ng-model="tableControl.table.all.filters.direction"] .ui-select-toggle').trigger('click'));
    bpm.act($ => $('[ng-model="tableControl.table.all.filters.direction"] .ui-select-choices-row:contains(Send)').first().trigger('click'));
    bpm.act(() => { picker.tableControl.table.all.filters.system = 2; });
    assert.deepEqual(services.map(query => [query.get('direction'), query.get('systemId')]), [[null, null], ['1', null], ['1', '2']]);

    const article = open('articleLinkedItems', $httpBackend => {
        $httpBackend.whenGET('/api/Articles/4').respond(collection([{ ArticleId: 4, Title: 'Order flow', Slug: 'order-flow', DocumentType: 0, Applications: [] }]));
        asking('Applications', applications)($httpBackend);
        $httpBackend.whenGET('/api/MonitorAgents?numberOfItems=1000&page=1').respond(collection([{ MonitorAgentId: 5, Name: 'BizTalk agent' }]));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    article.flush();
    article.act($ => $('.card-header:contains(Applications) button:contains(Edit)').trigger('click'));
    const agent = '#EditModalApplications [ng-model="tableControl.table.all.filters.monitorAgent"]';
    article.act($ => $(agent + ' .ui-select-toggle').trigger('click'));
    await new Promise(done => setTimeout(done, 10)); // the picker asks for its choices once it is open
    article.act(() => { });
    article.act($ => $(agent + ' .ui-select-choices-row:contains(BizTalk agent)').trigger('click'));
    assert.deepEqual(applications.map(query => query.get('monitorAgentIds')), [null, '5']);
});

test('the role\'s C4 Diagram Sets Edit lists the restricted sets too', () => {
    const asked = [];
    const page = open('adGroupsRole', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Permissions: [], Users: [], ActiveDirectoryGroups: [], C4DiagramSetIds: [] }]));
        asking('C4DiagramSets', asked, [{ C4DiagramSetId: 4, Name: 'Payroll' }])($httpBackend);
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    asked.length = 0;
    page.act($ => $('button[ng-click="openEditC4DiagramSets()"]').trigger('click'));
    assert.deepEqual(asked.map(query => query.get('includeRestricted')), ['true']);
});

test('a time interval\'s Save waits for the check of the quantity last typed, not an earlier one answering later', () => {
    const saved = [];
    const page = open('timeInterval', $httpBackend => {
        $httpBackend.whenGET('/api/TimeIntervals/3').respond(collection([{ TimeIntervalId: 3, Quantity: 15, Unit: 1, Description: 'Quarter' }]));
        $httpBackend.whenGET(/^\/api\/TimeIntervals\/3\/IsAvailable\?/).respond((method, url) => [200, collection([!/quantity=30/.test(url)])]);
        $httpBackend.whenPUT('/api/TimeIntervals/3').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    }, window => window.eval(rendered('timeInterval').match(/var timeIntervalModel = [^\n]*\n[^\n]*/)[0]));
    page.flush();
    const quantity = page.$('input[ng-model="timeInterval.Quantity"]');
    quantity.val('3').trigger('input');
    quantity.val('30').trigger('input');
    page.$httpBackend.flush(1); // the check of 3 answers while that of 30 is pending
    page.$('button[ng-click="save()"]').trigger('click');
    page.flush();
    page.act($ => $('button[ng-click="save()"]').trigger('click'));
    assert.match(page.text('[ng-show="inUse"]'), /30 Minutes exists already/);
    assert.deepEqual(saved, []);
});
