const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

test('log views list, the search lists the events found, an event opens', () => {
    const list = open('logViews', $httpBackend => {
        $httpBackend.whenGET('/localapi/LogViews?filter=&numberOfItems=25&page=1').respond(collection([{ LogViewId: 1, Name: 'Orders', Description: 'Order flow' }], 1));
    });
    list.flush();
    assert.match(list.text('table tbody'), /Orders\s.*Order flow/);
    assert.match(list.text('.small'), /1 Log Views/);

    let asked;
    const search = open('logView', $httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond((method, url) => { asked = new URL(url, 'http://localhost'); return [200, rendered('flowSearch')]; });
    });
    search.act($ => {
        $('input[type=datetime-local]').first().val('2026-12-18T09:00').trigger('input');
        search.submit('#FlowSearchForm');
    });
    assert.equal(asked.searchParams.get('logViewId'), '1');
    const searchJson = JSON.parse(asked.searchParams.get('searchJson'));
    assert.equal(searchJson.Page, 1);
    assert.match(searchJson.From, /^2026-12-18T09:00:00/);
    const link = search.$('#FlowSearchResult a[href^="/Log/ViewDetails"]');
    assert.equal(link.length, 1);
    assert.ok(link.attr('href').endsWith('&searchJson=' + encodeURIComponent(asked.searchParams.get('searchJson'))));
    assert.ok(!search.$('#FlowSearchResult [ng-show="showSecondButtons"]').hasClass('ng-hide'));

    const details = open('viewDetails', () => { });
    assert.match(details.text('main'), /Order 4711 received/);
    assert.ok(details.$('main .api-message').first().hasClass('ng-hide'));
});

test('a found event is resent from its row; the modal lists the Web API\'s outcome', () => {
    let posted;
    const search = open('logView', $httpBackend => {
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('flowSearch'));
        $httpBackend.whenPOST('/api/Message/Resend?logViewId=1&useOriginalFilenames=false').respond((method, url, data) => {
            posted = JSON.parse(data);
            return [200, collection([{ StatusOk: true, Message: 'Sent to orders.out' }])];
        });
    });
    search.act($ => {
        $('input[type=datetime-local]').first().val('2026-12-18T09:00').trigger('input');
        search.submit('#FlowSearchForm');
    });
    search.act($ => $('#FlowSearchResult a:contains(Resend)').first().trigger('click'));
    assert.ok(search.$('#ResendMessageModal').hasClass('show'));
    assert.match(search.text('#ResendMessageModal .modal-body'), /Resend 1 message/);
    search.act($ => {
        $('#ResendMessageModalComment').val('once more').trigger('input');
        $('#ResendMessageModal button:contains(Resend)').trigger('click');
    });
    assert.deepEqual(posted, [{ EventId: '00000000-0000-0000-0000-000000000001', LogDatabaseId: 1, Comment: 'once more' }]);
    assert.equal(search.text('#ResendMessageModal li'), 'Resent: Sent to orders.out');
});

test('a found event\'s "view formatted" shows the message as its stylesheet renders it', () => {
    const search = open('logView', $httpBackend => $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('flowSearch')));
    search.act($ => {
        $('input[type=datetime-local]').first().val('2026-12-18T09:00').trigger('input');
        search.submit('#FlowSearchForm');
    });
    search.act($ => $('#FlowSearchResult button:contains(Order as HTML)').first().trigger('click'));
    assert.ok(search.$('#viewMessageModal').hasClass('show'));
    assert.match(search.text('#viewMessageModal .modal-title'), /Order as HTML/);
    assert.match(search.$('#viewMessageModal iframe').attr('src'), /^\/Message\/View\?logViewId=1&stylesheetId=3&logDatabaseId=1&eventId=/);
});
