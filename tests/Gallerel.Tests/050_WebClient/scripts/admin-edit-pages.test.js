const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// An edit page: the item is loaded from api/<Type>s/N into the form; Save with the Name emptied calls
// nothing and shows that the Name is required, Save with a Name puts the item to api/<Type>s/N.
function editAndSave(page, route, id, name, answers) {
    const saved = [];
    const p = open(page, $httpBackend => {
        $httpBackend.whenGET(`/api/${route}/${id}`).respond(collection([{ [route.replace(/s$/, '') + 'Id']: id, Name: name, Roles: [{ RoleId: 2, Name: 'Operators' }], ...answers }]));
        $httpBackend.whenPUT(`/api/${route}/${id}`).respond((method, url, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
        $httpBackend.whenGET(/.*/).respond(collection([])); // the page's other lists
    });
    p.flush();
    const nameInput = p.$('input[ng-model$=".Name"]').first();
    assert.equal(nameInput.val(), name);
    const save = p.$('.footer button:contains(Save)');
    p.act(() => { nameInput.val('').trigger('input'); save.trigger('click'); });
    assert.equal(saved.length, 0);
    p.act(() => { nameInput.val(name + ' (new)').trigger('input'); save.trigger('click'); });
    assert.deepEqual(saved.map(s => s.Name), [name + ' (new)']);
    return p;
}

test('a monitor view is loaded in Administration with its roles, and saved once its Name is given', () => {
    const p = editAndSave('adminMonitorView', 'MonitorViews', 1, 'Queues');
    assert.match(p.text('.card:has(> .card-header:contains(Roles)) li'), /Operators/);
});

test('a log view is loaded in Administration, and saved once its Name is given', () => {
    const p = editAndSave('adminLogView', 'LogViews', 1, 'Orders');
    assert.ok(p.$('#Name').length);
});

test('a search field is loaded with its expressions, one naming no message type marked, and saved once its Name is given', () => {
    const p = editAndSave('adminSearchField', 'SearchFields', 4, 'Order number', { SearchFieldDataType: { Name: 'Text' }, SearchFieldExpressions: [{ Expression: '//Order/Id', SearchFieldExpressionType: { Name: 'XPath' }, MessageTypes: [] }] });
    assert.match(p.text('li[ng-repeat^="searchFieldExpression"]'), /XPath .*\/\/Order\/Id .*This expression has no Message Types/);
});

test('an alarm plugin is loaded, and saved once its Name is given', () => {
    editAndSave('alarmPlugin', 'Alarms', 2, 'Mail the operators');
});
