const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('BPMs are listed, and a BPM\'s edit page shows its fields', () => {
    const list = open('bpms', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/BPMs\?/).respond(collection([{ BPMId: 1, Name: 'Order to cash', Description: 'From order to payment' }]));
    });
    list.flush();
    const rows = list.$('tr[ng-repeat^="bpm in $data"]');
    assert.equal(rows.length, 1);
    assert.match(rows.text().replace(/\s+/g, ' '), /Order to cash.*From order to payment/);

    const edit = open('bpmEdit', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/1').respond(collection([{ BPMId: 1, Name: 'Order to cash', Description: 'From order to payment' }]));
        $httpBackend.whenGET('/api/BPMs/CustomMetaDatas').respond(collection([]));
    });
    edit.flush();
    assert.equal(edit.$('#Name').val(), 'Order to cash');
    assert.equal(edit.$('#Description').val(), 'From order to payment');
    assert.equal(edit.$('a[title="View"]').attr('href'), '/Repository/BPM/1');
});
