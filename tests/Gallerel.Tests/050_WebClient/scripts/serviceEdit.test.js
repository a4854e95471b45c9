const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('a service edited and saved is put to its route, with an empty Name the form says so and sends nothing', () => {
    const puts = [];
    const edit = open('serviceEdit', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/(Systems|Articles\/Links)\?/).respond(collection([])); // and the documentation card's links
        $httpBackend.whenGET('/api/Services/1').respond(collection([{ ServiceId: 1, Name: 'Order intake', Description: 'Takes orders' }]));
        $httpBackend.whenPUT('/api/Services/1').respond((method, url, data) => { puts.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    edit.flush();
    const save = edit.$('.footer button:contains(Save)').first();
    assert.equal(edit.$('#ServiceName').val(), 'Order intake');
    assert.ok(save.prop('disabled'));

    edit.act($ => $('#ServiceDescription').val('Takes orders from the web shop').trigger('input'));
    edit.act(() => save.trigger('click'));
    assert.equal(puts.length, 1);
    assert.equal(puts[0].ServiceId, 1);
    assert.equal(puts[0].Name, 'Order intake');
    assert.equal(puts[0].Description, 'Takes orders from the web shop');

    edit.act($ => $('#ServiceName').val('').trigger('input'));
    const message = edit.$('.invalid-feedback:contains(A Name is required)');
    edit.act(() => save.trigger('click'));
    assert.ok(!message.hasClass('ng-hide'));
    assert.equal(puts.length, 1);
});

test('a service\'s edit page lists its related items in their cards', () => {
    const edit = open('serviceEdit', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/(Systems|Articles\/Links)\?/).respond(collection([])); // and the documentation card's links
        $httpBackend.whenGET('/api/Services/1').respond(collection([{ ServiceId: 1, Name: 'Order intake', Integrations: [{ IntegrationId: 2, Name: 'Order flow' }], TransportContracts: [{ Name: 'Order over queue' }] }]));
    });
    edit.flush();
    const card = title => edit.$('.card-header').filter((i, header) => edit.$(header).text().replace(/Edit$/, '').trim() === title).siblings('ul').text().trim();
    assert.equal(card('Integrations'), 'Order flow');
    assert.equal(card('Transport Contracts'), 'Order over queue');
});
