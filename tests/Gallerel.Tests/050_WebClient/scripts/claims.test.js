const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('claims are listed with the policies that use them; one is edited and saved, another added', () => {
    const puts = [], posts = [];
    const page = open('claims', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Claims\?/).respond(collection([{ ClaimId: 1, Key: 'department', Value: 'sales', Description: 'Sales staff', Policies: [{ PolicyId: 2, Name: 'Sales readers' }] }, { ClaimId: 2, Key: 'department', Value: 'it', Description: '', Policies: [] }]));
        $httpBackend.whenGET(/^\/api\/Claims\/(\d+\/)?IsKeyValueAvailable\?/).respond((method, url) => [200, collection([!/value=it(&|$)/.test(url)])]);
        $httpBackend.whenPUT('/api/Claims/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
        $httpBackend.whenPOST('/api/Claims').respond((method, url, data) => { posts.push(JSON.parse(data)); return [201, collection([JSON.parse(data)])]; });
    });
    page.flush();
    const rows = () => page.$('tr[ng-repeat^="claim in $data"]');
    assert.equal(rows().length, 2);
    assert.match(rows().eq(0).text().replace(/\s+/g, ' '), /department .*sales .*Sales readers/);

    const edit = (row, key, value) => {
        page.act(() => row.find('input[ng-model="claim.Key"]').val(key).trigger('input'));
        page.act(() => row.find('input[ng-model="claim.Value"]').val(value).trigger('input'));
    };
    page.act(() => rows().eq(0).find('[title=Edit]').trigger('click'));
    edit(rows().eq(0), 'department', 'it');
    assert.ok(!rows().eq(0).find('span:contains(already in use)').hasClass('ng-hide'));
    page.act(() => rows().eq(0).find('.btn:contains(Save)').trigger('click'));
    edit(rows().eq(0), 'department', 'sales-eu');
    page.act(() => rows().eq(0).find('.btn:contains(Save)').trigger('click'));
    assert.deepEqual(puts, [{ ClaimId: 1, Key: 'department', Value: 'sales-eu', Description: 'Sales staff' }]);

    page.act($ => $('.btn:contains(Add Claim)').trigger('click'));
    page.act(() => rows().eq(0).find('.btn:contains(Save)').trigger('click'));
    assert.ok(!rows().eq(0).find('span:contains(This field is required)').first().hasClass('ng-hide'));
    edit(rows().eq(0), 'region', 'north');
    page.act(() => rows().eq(0).find('.btn:contains(Save)').trigger('click'));
    assert.deepEqual(posts, [{ ClaimId: null, Key: 'region', Value: 'north', Description: '' }]);
});

test('a claim row\'s Delete picks the row and asks first; the modal refuses it while a policy uses the claim', () => {
    const removed = [];
    const page = open('claims', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Claims\?/).respond(collection([{ ClaimId: 1, Key: 'department', Value: 'sales', Policies: [{ PolicyId: 2, Name: 'Sales readers' }] }, { ClaimId: 2, Key: 'department', Value: 'it', Policies: [] }]));
        $httpBackend.whenDELETE(/^\/api\/Claims\//).respond((method, url) => { removed.push(url); return [200, collection([true])]; });
    });
    page.flush();
    const rows = page.$('tr[ng-repeat^="claim in $data"]');
    const yes = () => page.$('#ConfirmModalDelete button:contains(Yes)');
    assert.ok(rows.eq(0).find('a:contains(Restore)').hasClass('ng-hide'));
    page.act(() => rows.eq(0).find('a:contains(Delete)').trigger('click'));
    assert.ok(page.$('#ConfirmModalDelete').hasClass('show'));
    assert.match(page.text('#ConfirmModalDelete .modal-body'), /You can't delete this Claim: department = sales\. It is used in these Policies: Sales readers/);
    assert.ok(yes().prop('disabled'));
    page.act(() => rows.eq(1).find('a:contains(Delete)').trigger('click'));
    assert.ok(!yes().prop('disabled'));
    page.act(() => yes().trigger('click'));
    assert.deepEqual(removed, ['/api/Claims/2']);
});

test('the Is Deleted column comes with deleted claims, its header with its cells', () => {
    const page = open('claims', $httpBackend => $httpBackend.whenGET(/^\/api\/Claims\?/).respond(collection([{ ClaimId: 1, Key: 'department', Value: 'sales', IsDeleted: true, Policies: [] }])));
    page.flush();
    const columns = () => [page.$('table[ng-table] thead th').length, page.$('tr[ng-repeat^="claim in $data"] > td').length];
    assert.deepEqual(columns(), [5, 5]);
    page.act($ => $('input[ng-model="filters.includeDeleted"]').trigger('click'));
    assert.deepEqual(columns(), [6, 6]);
    assert.equal(page.text('tr[ng-repeat^="claim in $data"] .table-col-deleted .badge:not(.ng-hide)'), 'Deleted');
});
