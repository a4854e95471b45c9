const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// An application's or a category's page: the item is loaded; an empty Name is refused, a given one saved.
function namedItem(name, route, id) {
    const saved = [];
    const page = open(name, $httpBackend => {
        $httpBackend.whenGET(`/api/${route}/1`).respond(collection([{ [id]: 1, Name: 'Orders', Description: 'Order handling' }]));
        $httpBackend.whenPUT(`/api/${route}/1`).respond((method, url, data) => { saved.push(JSON.parse(data).Name); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    const input = page.$(`input[ng-model="${name}.Name"]`);
    assert.equal(input.val(), 'Orders');
    page.act($ => { input.val('').trigger('input'); $('button:contains(Save)').trigger('click'); });
    assert.match(page.text(`[ng-show="!pristine && !${name}.Name"]`), /The Name is required/);
    page.act($ => { input.val('Order intake').trigger('input'); $('button:contains(Save)').trigger('click'); });
    assert.deepEqual(saved, ['Order intake']);
}

test('an application is loaded; an empty Name is refused, a given one is saved', () => namedItem('application', 'Applications', 'ApplicationId'));
test('a category is loaded; an empty Name is refused, a given one is saved', () => namedItem('category', 'Categories', 'CategoryId'));

test('a resource is loaded with its history; Save waits for a changed description, then puts it', () => {
    const saved = [];
    const page = open('resource', $httpBackend => {
        $httpBackend.whenGET('/api/Resources/5').respond(collection([{ ResourceId: 5, Name: 'ERP inbound queue', Description: '', MonitorAgent: { Name: 'MSMQ agent' } }]));
        $httpBackend.whenGET('/localapi/MonitorViews/Resources/5/MonitorEvents').respond(collection([{ LogDateTime: '2026-12-18T10:00:00+00:00', StatusCode: 2, LogText: '12 messages waiting' }]));
        $httpBackend.whenPUT('/api/Resources/5').respond((method, url, data) => { saved.push(JSON.parse(data).Description); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    assert.match(page.text('#resourceDetails dl'), /ERP inbound queue.*MSMQ agent/);
    assert.match(page.text('#resourceHistory tr[ng-repeat^="history"]'), /12 messages waiting/);
    const save = page.$('button:contains(Save)');
    assert.ok(save.prop('disabled'));
    page.act($ => { $('textarea[ng-model="resource.Description"]').val('Orders from the ERP').trigger('input'); save.trigger('click'); });
    assert.deepEqual(saved, ['Orders from the ERP']);
});

test('a policy is loaded with its claims and roles; an empty Name is refused, a chosen role is saved with it', () => {
    const saved = [];
    const page = open('policy', $httpBackend => {
        $httpBackend.whenGET('/api/Claims?numberOfItems=-1').respond(collection([{ ClaimId: 1, Key: 'group', Value: 'operators' }]));
        $httpBackend.whenGET('/api/Roles?numberOfItems=-1').respond(collection([{ RoleId: 2, Name: 'Operators' }, { RoleId: 3, Name: 'Auditors' }]));
        $httpBackend.whenGET('/api/Policies/7').respond(collection([{ PolicyId: 7, Name: 'Operations staff', Claims: [{ ClaimId: 1, Key: 'group', Value: 'operators' }], Roles: [{ RoleId: 2, Name: 'Operators' }] }]));
        $httpBackend.whenPUT('/api/Policies/7').respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    page.flush();
    assert.equal(page.$('input[ng-model="policy.Name"]').val(), 'Operations staff');
    assert.deepEqual(page.$('input[type=checkbox]').map((i, box) => box.checked).get(), [true, true, false]);
    page.act($ => { $('input[ng-model="policy.Name"]').val('').trigger('input'); $('button:contains(Save)').trigger('click'); });
    assert.match(page.text('[ng-show="!pristine && !policy.Name"]'), /The Name is required/);
    page.act($ => { $('input[ng-model="policy.Name"]').val('Operations').trigger('input'); $('#role3').trigger('click'); $('button:contains(Save)').trigger('click'); });
    assert.deepEqual(saved.map(p => [p.Name, p.Claims.length, p.Roles.map(r => r.RoleId)]), [['Operations', 1, [2, 3]]]);
});
