const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The scope helpers of the built views, a role's Windows AD Groups card and C4 Diagram Sets Edit, the lists'
// filters (Parts/Filters/*) and the Monitoring Agents' Manage Tags save.
const services = (asked, answer) => $httpBackend => $httpBackend.whenGET(/^\/api\/Services\?/).respond((method, url) => {
    asked.push(new URL(url, 'http://localhost').searchParams);
    return [200, collection(answer || [])];
});

test('the Services list shows each service\'s direction, its icon titled with its name (directionHelper)', () => {
    const page = open('services', services([], [{ ServiceId: 1, Name: 'Order intake', Direction: 1 }, { ServiceId: 2, Name: 'Order inbox', Direction: 0 }]));
    page.flush();
    const icons = page.$('tr[ng-repeat^="service in $data"] td.table-col-direction i').get();
    assert.deepEqual(icons.map(i => [i.title, i.className]), [['Send', 'fas fa-fw fa-arrow-right-from-bracket'], ['Receive', 'fas fa-fw fa-arrow-right-to-bracket']]);
});

test('the Services list\'s System filter lists the systems as it opens and sends the one chosen, none once it is cleared', async () => {
    const asked = [];
    const page = open('services', $httpBackend => {
        services(asked)($httpBackend);
        $httpBackend.whenGET('/api/Systems?numberOfItems=1000&page=1').respond(collection([{ SystemId: 2, Name: 'ERP' }, { SystemId: 3, Name: 'Webshop' }]));
    });
    page.flush();
    page.act($ => $('[ng-model="filters.system"] .ui-select-toggle').trigger('click'));
    await new Promise(done => setTimeout(done, 10)); // the picker asks for its choices once it is open
    page.act(() => { });
    page.act($ => $('[ng-model="filters.system"] .ui-select-choices-row:contains(ERP)').trigger('click'));
    page.act($ => $('[ng-model="filters.system"] [ng-click="$select.clear($event)"]').trigger('click'));
    assert.deepEqual(asked.map(query => query.get('systemId')), [null, '2', null]);
});

test('a role\'s Windows AD Groups card and C4 Diagram Sets Edit pick the groups and sets that Save sends with the role', () => {
    let saved;
    const page = open('adGroupsRole', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Permissions: [], Users: [], ActiveDirectoryGroups: [], C4DiagramSetIds: [] }]));
        $httpBackend.whenGET(/^\/api\/ActiveDirectoryGroups\?/).respond(collection([{ ActiveDirectoryGroupId: 3, Name: 'CORP\\Operators' }]));
        $httpBackend.whenGET(/^\/api\/C4DiagramSets\?/).respond(collection([{ C4DiagramSetId: 1, Name: 'Order platform' }, { C4DiagramSetId: 4, Name: 'Payroll' }]));
        $httpBackend.whenPUT('/api/Roles/2').respond((method, url, data) => { saved = JSON.parse(data); return [200, collection([saved])]; });
    });
    page.flush();
    const card = '.card:has(> .card-header:contains(Windows AD Groups))';
    page.act($ => $(card + ' button:contains(Edit)').trigger('click'));
    page.act($ => $('#EditModalActiveDirectoryGroups input[type=checkbox]').trigger('click'));
    page.act($ => $('#EditModalActiveDirectoryGroups button:contains(Confirm)').trigger('click'));
    assert.equal(page.text(card + ' li'), 'CORP\\Operators');
    page.act($ => $('button[ng-click="openEditC4DiagramSets()"]').trigger('click'));
    page.act($ => $('#EditC4DiagramSets label:contains(Payroll)').prev('input').trigger('click'));
    page.act($ => $('#EditC4DiagramSets button:contains(Confirm)').trigger('click'));
    page.act($ => $('.footer button:contains(Save)').trigger('click'));
    assert.deepEqual([saved.ActiveDirectoryGroups.map(g => g.ActiveDirectoryGroupId), saved.C4DiagramSetIds], [[3], [4]]);
});

test('the Monitoring Agents\' Manage Tags save sends the checked agents\' tag change to api/MonitorAgents/Tags/Batch', () => {
    const calls = [];
    const page = open('monitorAgents', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/MonitorAgents\?/).respond(collection([{ MonitorAgentId: 1, Name: 'BizTalk agent', Tags: [{ TagId: 7, Name: 'EDI' }] }, { MonitorAgentId: 2, Name: 'MQ agent', Tags: [] }]));
        $httpBackend.whenGET(/^\/api\/MonitorAgents\/IsAlive\//).respond(collection([]));
        $httpBackend.whenPOST('/api/MonitorAgents/Tags/Batch').respond((method, url, data) => { calls.push(JSON.parse(data)); return [200, collection(['TagsChanged', 'TagsChanged'])]; });
    });
    page.flush();
    page.act($ => $('#multiCheckAll').trigger('click'));
    page.act($ => $('[data-testid="with-selected-action"]:contains(Manage Tags)').trigger('click'));
    page.act($ => $('#ManageTagsModal-all-7').trigger('click'));
    page.act($ => $('[data-testid="manage-tags-consolidate"] [data-testid="manage-tags-save-section"]').trigger('click'));
    assert.deepEqual(calls, [{ Ids: [1, 2], AddTagIds: [7], RemoveTagIds: [] }]);
});
