// A role's permits and a stylesheet's template type are chosen and saved.
const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

const pick = (page, model, choice) => {
    page.act($ => $(`.ui-select-container[ng-model="${model}"] .ui-select-toggle`).first().trigger('click'));
    page.act($ => $(`.ui-select-container[ng-model="${model}"] .ui-select-choices-row:contains(${choice})`).first().trigger('click'));
};

test('a permit chosen in a monitor view\'s row is sent by the role\'s Save', () => {
    let saved;
    const page = open('role', $httpBackend => {
        $httpBackend.whenGET('/api/Roles/2').respond(collection([{ RoleId: 2, Name: 'Operators', Permissions: [{ ObjectType: 200, Permitted: true },
            { ObjectType: 210, ObjectId: 3, Permitted: true, Object: { Name: 'Queues' }, Permissions: [] }] }]));
        $httpBackend.whenGET(/^\/api\/Policies\/GetByRoleId/).respond(collection([]));
        $httpBackend.whenPUT('/api/Roles/2').respond((method, url, data) => { saved = JSON.parse(data); return [200, collection([saved])]; });
    });
    page.flush();
    page.act($ => $('a[ng-click="monitorLoad()"]').trigger('click'));
    pick(page, 'item.p2101.value', 'Deny');
    assert.match(page.text('#permissions-monitor-tab tr[ng-repeat="item in $data"] [ng-model="item.p2101.value"] .ui-select-match'), /Deny/);
    page.act($ => $('.footer button:contains(Save)').trigger('click'));
    assert.deepEqual(saved.Permissions[1].Permissions.map(p => [p.ObjectType, p.ObjectId, p.Permitted]), [[2101, 3, false]]);
});

test('a stylesheet\'s template type chosen is sent by Save', () => {
    const saved = [];
    const page = open('stylesheet', $httpBackend => {
        $httpBackend.whenGET('/api/Stylesheets/3').respond(collection([{ StylesheetId: 3, Name: 'Order as HTML', Template: '<xsl:stylesheet/>', TemplateType: 0 }]));
        $httpBackend.whenPUT('/api/Stylesheets/3').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    pick(page, 'selectDirectorStylesheetTemplateTypes.value.direction', 'Liquid');
    page.act($ => $('button[ng-click="save()"]').first().trigger('click'));
    assert.deepEqual(saved.map(s => s.TemplateType), [1]);
});
