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

test('monitoring agents are listed with the online state the Web API checked for each', () => {
    const page = open('monitorAgents', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/MonitorAgents\?/).respond(collection([{ MonitorAgentId: 1, Name: 'BizTalk agent', Server: 'BTS01' }, { MonitorAgentId: 2, Name: 'MQ agent', Server: 'MQ01' }]));
        $httpBackend.whenGET('/api/MonitorAgents/IsAlive/Batch?ids=1,2').respond(collection([{ MonitorAgentId: 1, IsAlive: true }, { MonitorAgentId: 2, IsAlive: false }]));
    });
    page.flush();
    const rows = page.$('tr[ng-repeat^="monitorAgent in $data"]');
    assert.match(page.$(rows[0]).text().replace(/\s+/g, ' '), /BizTalk agent .*BTS01/);
    const shown = row => page.$(row).find('[ng-show^="isAliveByMonitorAgentId"]:not(.ng-hide)').attr('title');
    assert.match(shown(rows[0]), /^Online/);
    assert.match(shown(rows[1]), /^Offline/);
});

test('a stylesheet is loaded, and Save (off until something changed) puts the changed stylesheet', () => {
    const saved = [];
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Order as HTML', Template: '<xsl:stylesheet/>', TemplateType: 0 }]));
        $httpBackend.whenPUT('/api/Stylesheets/3').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    const save = page.$('button[ng-click="save()"]').first();
    assert.equal(page.$('input[ng-model="stylesheet.Name"]').val(), 'Order as HTML');
    assert.ok(save.prop('disabled'));
    page.act($ => $('input[ng-model="stylesheet.Name"]').val('Order as text').trigger('input'));
    assert.ok(!save.prop('disabled'));
    page.act(() => save.trigger('click'));
    assert.deepEqual(saved.map(s => [s.StylesheetId, s.Name, s.Template]), [[3, 'Order as text', '<xsl:stylesheet/>']]);
});
