const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('users list with their roles; a user\'s roles are changed in the role modal and saved', () => {
    const list = open('users', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Users\?/).respond(collection([
            { UserId: 1, Name: 'Ann', DomainUserName: 'CORP\\ann', Roles: [{ RoleId: 2, Name: 'Operators' }] },
            { UserId: 2, Name: 'Bo', DomainUserName: 'CORP\\bo', Roles: [] }]));
    });
    list.flush();
    const rows = list.$('tr[ng-repeat="user in $data"]');
    assert.equal(rows.length, 2);
    assert.match(rows.eq(0).text().replace(/\s+/g, ' '), /Ann CORP\\ann .*Operators/);

    let saved;
    const user = open('user', $httpBackend => {
        $httpBackend.whenGET('/api/Users/1').respond(collection([{ UserId: 1, Name: 'Ann', DomainUserName: 'CORP\\ann', Roles: [{ RoleId: 2, Name: 'Operators' }] }]));
        $httpBackend.whenGET('/api/Users/1/Permissions').respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([{ RoleId: 2, Name: 'Operators' }, { RoleId: 3, Name: 'Auditors' }]));
        $httpBackend.whenPUT('/api/Users/1').respond((method, url, data) => { saved = JSON.parse(data); return [200, collection([saved])]; });
    });
    user.flush();
    assert.equal(user.text('.card:has(.card-header:contains(Roles)) li'), 'Operators');
    user.act($ => $('.card-header:contains(Roles) button:contains(Edit)').trigger('click'));
    const all = user.$('#roles-all-tab tr[ng-repeat="item in $data"]');
    assert.deepEqual(all.map((i, tr) => tr.querySelector('input').checked).get(), [true, false]);
    user.act($ => {
        all.eq(0).find('input').trigger('click');
        all.eq(1).find('input').trigger('click');
        $('#EditModalRoles button:contains(Confirm)').trigger('click');
    });
    assert.equal(user.text('.card:has(.card-header:contains(Roles)) li'), 'Auditors');
    user.act($ => $('.footer button:contains(Save)').trigger('click'));
    assert.deepEqual(saved.Roles.map(r => r.RoleId), [3]);
    assert.match(user.text('body'), /The User is saved/);
});

test('the user page\'s permission columns are headed from their templates; its Log tab lists what its roles grant', () => {
    const user = open('user', $httpBackend => {
        $httpBackend.whenGET('/api/Users/1').respond(collection([{ UserId: 1, Name: 'Ann', Roles: [] }]));
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([]));
        // The permissions of the user's roles together.
        $httpBackend.whenGET('/api/Users/1/Permissions').respond(collection([{ ObjectType: 100, Permitted: true },
            { ObjectType: 110, ObjectId: 1, Permitted: true, Object: { Name: 'Orders' }, Permissions: [{ ObjectType: 1100, Permitted: false }] }]));
    });
    user.flush();
    const headers = user.$('th[ng-include^="\'permissions-table/"]').map((i, th) => user.$(th).text().trim()).get();
    assert.deepEqual(headers, ['Access', 'Access', 'Access', 'Create', 'Modify']);
    user.act($ => $('a[ng-click="logLoad()"]').trigger('click'));
    assert.match(user.text('a[ng-click="logLoad()"]'), /Log Permissions \(1\)/);
    assert.match(user.text('#permissions-log-tab tr[ng-repeat="item in $data"]'), /Orders Allow.*Deny/);
});

test('a system parameter is edited and saved to its key', () => {
    let put;
    const page = open('systemParameter', $httpBackend => {
        $httpBackend.whenGET('/api/SystemParameters/GetByKey/CustomerName').respond(collection([{ Key: 'CustomerName', Value: 'Old', Description: 'The customer' }]));
        $httpBackend.whenPUT('/api/SystemParameters/CustomerName').respond((method, url, data) => { put = JSON.parse(data); return [200, collection([put])]; });
    });
    page.flush();
    assert.equal(page.$('#Value').val(), 'Old');
    page.act($ => { $('#Value').val('New').trigger('input'); $('form[name=SystemParameterForm] button[type=submit]').trigger('click'); });
    assert.equal(put.Value, 'New');
    assert.match(page.text('body'), /The System Parameter is saved/);
});

test('a log agent with an empty name is refused with the view\'s message, with a name and address it is added', () => {
    let posted = [];
    const page = open('logAgent', $httpBackend => {
        $httpBackend.whenPOST('/api/LogAgents').respond((method, url, data) => { posted.push(JSON.parse(data)); return [200, collection([{ ...JSON.parse(data), LogAgentId: 7 }])]; });
    });
    const message = () => page.$('.invalid-feedback:contains(Name is required)');
    assert.ok(message().hasClass('ng-hide'));
    page.act($ => { $('#WebSite').val('http://erp.example/agent').trigger('input'); $('.footer button:contains(Save)').trigger('click'); });
    assert.equal(posted.length, 0);
    assert.ok(!message().hasClass('ng-hide'));
    page.act($ => { $('#Name').val('ERP agent').trigger('input'); $('#LogAgentValueId').val('12').trigger('input'); $('.footer button:contains(Save)').trigger('click'); });
    assert.deepEqual([posted.length, posted[0].Name, posted[0].WebSite, posted[0].LogAgentValueId], [1, 'ERP agent', 'http://erp.example/agent', 12]);
    assert.match(page.text('body'), /The Log Agent is saved/);
});

test('export posts the checked roles and downloads the file the web client made of the Web API\'s answer', () => {
    let parcels;
    const page = open('exportRoles', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Roles\?/).respond(collection([{ RoleId: 2, Name: 'Operators' }, { RoleId: 3, Name: 'Auditors' }]));
        $httpBackend.whenPOST(/^\/localapi\/Export\/Download/).respond((method, url, data) => {
            parcels = JSON.parse(data);
            return [200, { collection: { items: [{ href: 'http://localhost/Export/Download?file=abc' }] } }];
        });
    });
    page.flush();
    page.act($ => { $('tr:contains(Auditors) input').trigger('click'); $('button:contains(Export)').trigger('click'); });
    assert.deepEqual(parcels, [{ ParcelTypeId: 21, Items: [{ RoleId: 3, Name: 'Auditors' }] }]);
    assert.equal(page.$('a:contains(Download the export)').attr('href'), 'http://localhost/Export/Download?file=abc');
});

test('the licence page shows the Web API\'s licence, and its refusal of a key that is not valid', () => {
    let verified, stored = false;
    const page = open('manageLicense', $httpBackend => {
        $httpBackend.whenGET('/api/Status/licenseinformation').respond(collection([{ ProductName: 'Gallerel', CustomerName: 'Test AB', NeverExpires: false, ExpiryDate: '2027-01-31' }]));
        $httpBackend.whenPOST('/api/Status/licenseinformation/verify').respond((method, url, data) => { verified = JSON.parse(data); return [200, collection([false])]; });
        $httpBackend.whenPUT('/api/Status/licenseinformation').respond(() => { stored = true; return [200, collection([{}])]; });
    });
    page.flush();
    assert.match(page.text('dl'), /ProductGallerel CustomerTest AB Expires2027-01-31/);
    page.act($ => { $('#productKey').val('NOT-A-KEY').trigger('input'); $('button[type=submit]:contains(Save)').trigger('click'); });
    assert.deepEqual(verified, { CustomerName: 'Test AB', ProductKey: 'NOT-A-KEY' });
    assert.ok(!stored);
    assert.match(page.text('body'), /The product key is not valid for this customer/);
});

test('log audit search sends the form as searchJson and shows the audits found', () => {
    let searchJson;
    const page = open('logAudit', $httpBackend => {
        $httpBackend.whenGET(/^\/LogAudit\/Search\?/).respond((method, url) => {
            searchJson = JSON.parse(new URL(url, 'http://localhost').searchParams.get('searchJson'));
            return [200, '<table><tr><td>Edit User</td></tr></table>'];
        });
    });
    page.act($ => { $('input[ng-model="searchParameters.Operation"]').val('Edit User').trigger('input'); $('form[name=logAuditSearchForm] button[type=submit]').trigger('click'); });
    assert.deepEqual(searchJson, { Users: [], Levels: [], Page: 1, NumberOfItems: 50, Operation: 'Edit User' });
    assert.equal(page.text('#LogAuditSearchResult td'), 'Edit User');
});
