// The log search result's toolbar and pager, and an event's Comments and Additional Field
// Values tabs.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

const searched = answer => {
    const page = open('logView', answer);
    page.act(() => page.submit('#FlowSearchForm'));
    return page;
};

test('the result\'s toolbar Delete asks with the checked events\' count and removes them', () => {
    let removed;
    const page = searched($httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('flowSearch'));
        $httpBackend.whenPOST('/api/Message/Remove?logViewId=1').respond((method, url, data) => { removed = JSON.parse(data); return [200, collection([])]; });
    });
    page.act($ => { $('input[ng-model="tableControl.items[0].checked"]').trigger('click'); $('#FlowSearchResult button:contains(Delete)').first().trigger('click'); });
    assert.ok(page.$('#ConfirmModalBulkDelete').hasClass('show'));
    assert.match(page.text('#ConfirmModalBulkDelete .modal-body'), /Delete 1 Log Events/);
    page.act($ => $('#ConfirmModalBulkDelete button:contains(Yes)').trigger('click'));
    assert.deepEqual(removed, [{ EventId: '00000000-0000-0000-0000-000000000001', LogDatabaseId: 1 }]);
});

test('the result\'s toolbar Comment posts one text for the checked events, by log database', () => {
    let posted;
    const page = searched($httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('flowSearch'));
        $httpBackend.whenPOST('/api/Comments/BulkInsert?logViewId=1').respond((method, url, data) => { posted = JSON.parse(data); return [200, collection([true])]; });
    });
    page.act($ => { $('input[ng-model="tableControl.items[0].checked"]').trigger('click'); $('#FlowSearchResult button:contains(Comment)').first().trigger('click'); });
    assert.ok(page.$('#BulkCommentModal').hasClass('show'));
    page.act($ => $('#BulkCommentModalText').val('Resent by hand').trigger('input'));
    page.act($ => $('#BulkCommentModal button:contains(Save)').trigger('click'));
    assert.deepEqual(posted, { DatabaseEventIds: [{ LogDatabaseId: 1, EventIds: ['00000000-0000-0000-0000-000000000001'] }], Text: 'Resent by hand' });
});

test('the pager\'s page 2 searches again for the second page of 50', () => {
    const asked = [];
    const page = searched($httpBackend => $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond((method, url) => {
        asked.push(JSON.parse(new URL(url, 'http://localhost').searchParams.get('searchJson')));
        return [200, rendered('flowSearch')];
    }));
    const pager = page.$('#FlowSearchResult .pagination').first();
    assert.deepEqual(pager.find('.page-item').map((i, item) => page.$(item).text()).get(), ['Previous', '1', '2', 'Next']);
    page.act(() => pager.find('a:contains(2)').trigger('click'));
    assert.deepEqual(asked.map(json => [json.Page, json.NumberOfItems]), [[1, 50], [2, 50]]);
});

test('an event\'s comment is posted with its text, and its Comments tab lists them again', () => {
    let posted;
    const page = open('commentViewDetails', $httpBackend => {
        $httpBackend.whenPOST('/api/Comments?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1').respond((method, url, data) => { posted = JSON.parse(data); return [200, collection([posted])]; });
        $httpBackend.whenGET('/api/Comments?eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1&logViewId=1').respond(collection([
            { Text: 'Looks fine', CreatedBy: 'ann' }, { Text: 'Checked with the ERP', CreatedBy: 'tester' }]));
    });
    assert.match(page.text('a[href^="#commentTab_"]'), /Comments \(1\)/);
    assert.match(page.text('[id^=commentTab_] li'), /ann .*Looks fine/);
    page.act($ => $('[id^=commentTab_] textarea').val('Checked with the ERP').trigger('input'));
    page.act($ => $('[id^=commentTab_] button:contains(Add comment)').trigger('click'));
    assert.deepEqual(posted, { Text: 'Checked with the ERP' });
    assert.match(page.text('[id^=commentTab_] ul'), /Looks fine.*tester.*Checked with the ERP/);
    assert.match(page.text('a[href^="#commentTab_"]'), /Comments \(2\)/);
});

test('a blank comment is not posted', () => {
    const page = open('viewDetails', () => { }); // a POST would be an unexpected call
    page.act($ => $('[id^=commentTab_] textarea').val('  ').trigger('input'));
    assert.ok(page.$('[id^=commentTab_] button:contains(Add comment)').prop('disabled'));
    page.act(() => page.submit('[id^=commentTab_] form'));
});

test('an event\'s Additional Field Values tab shows its values under their headings', () => {
    const page = open('viewDetails', () => { });
    assert.ok(page.$('[id^=additionalTab_]').hasClass('active'));
    assert.match(page.text('[id^=additionalTab_]'), /^Ids Gallerel # 0 Event Id 00000000-0000-0000-0000-000000000001 .* Log Text Log text Order 4711 received Information/);
});
