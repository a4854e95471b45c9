const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('the End Points list shows when an end point first and last saw an event', () => {
    const list = open('allRightsEndPoints', $httpBackend => $httpBackend.whenGET(/^\/api\/EndPoints\?/).respond(collection([
        { EndPointId: 1, Name: 'Orders queue', EventCount: 3, EventFirstSeen: '2026-12-18T10:00:00+01:00', EventLastSeen: '2026-12-19T11:30:00+01:00' }])));
    list.flush();
    const first = list.$('tr[ng-repeat^="endPoint in $data"] span[title^="First time"]');
    assert.equal(first.contents().first().text(), list.window.moment('2026-12-18T09:00:00Z').format('YYYY-MM-DD HH:mm:ss'));
    assert.match(first.attr('title'), /:: 2026-12-18 10:00:00 \+01:00$/);
});

