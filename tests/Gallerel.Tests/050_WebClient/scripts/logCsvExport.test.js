// A log search's result exported to CSV.
const test = require('node:test');
const assert = require('node:assert');
const { open, rendered } = require('./page');

test('a log search\'s Export to CSV downloads the search up to the page and with the delimiter chosen', () => {
    const search = open('logView', $httpBackend => $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond(rendered('flowSearch')));
    search.act(() => search.submit('#FlowSearchForm'));
    search.act($ => $('#FlowSearchResult button:contains(Export to CSV)').trigger('click'));
    search.act($ => $('#PrintSettingsModalPages').val('2').trigger('input'));
    search.act($ => $('#PrintSettingsModalDelimiter').val(',').trigger('input'));
    const url = new URL(search.$('#PrintSettingsModal a:contains(Export)').attr('href'), 'http://localhost');
    assert.deepEqual([url.pathname, url.searchParams.get('logViewId'), JSON.parse(url.searchParams.get('searchJson')).Page, url.searchParams.get('csv'), url.searchParams.get('csvDelimeter')],
        ['/Log/FlowSearch', '1', 1, '2', ',']);
});
