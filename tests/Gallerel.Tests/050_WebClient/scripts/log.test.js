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
