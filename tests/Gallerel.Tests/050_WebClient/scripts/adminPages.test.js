const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('tags are listed with their uses; a name is edited and saved, and a tag\'s uses are cleared once confirmed', () => {
    const calls = [];
    const page = open('tags', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Tags\/Search\?/).respond(collection([{ TagId: 7, Name: 'orders', Usage: [{ ItemType: 1, Name: 'Order flow' }] }]));
        $httpBackend.whenPUT('/api/Tags/7').respond((method, url, data) => { calls.push(`PUT ${url} ${JSON.parse(data).Name}`); return [200, collection([])]; });
        $httpBackend.whenDELETE('/api/Tags/7/Clear').respond((method, url) => { calls.push(`DELETE ${url}`); return [200, collection([])]; });
    });
    page.flush();
    assert.match(page.text('tr[ng-repeat^="tag in $data"]'), /orders .*Order flow/);
    page.act($ => {
        $('[ng-click="startEditing(tag)"]').trigger('click');
        $('input[ng-model="tag.Name"]').val('sales orders').trigger('input');
        $('[ng-click="stopEditing(tag,true)"]').trigger('click');
    });
    page.act($ => { $('[ng-click="setSelectedTag(tag)"][data-target="#ConfirmModalClear"]').trigger('click'); $('#ConfirmModalClear button:contains(Yes)').trigger('click'); });
    assert.deepEqual(calls, ['PUT /api/Tags/7 sales orders', 'DELETE /api/Tags/7/Clear']);
});
