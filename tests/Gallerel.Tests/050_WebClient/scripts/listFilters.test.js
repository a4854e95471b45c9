const test = require('node:test');
const assert = require('node:assert');
const { open, collection, landscape } = require('./page');

// The list filters Parts/Filters/CustomFieldType, CustomMetaDataType, CustomMetaDataRepositoryType,
// MonitorView, SearchFieldDataType, DisplayFieldType, Category and Application, over Parts/Filters/_SelectDirector.
const asking = (route, asked) => $httpBackend => $httpBackend.whenGET(new RegExp(`^/api/${route}\\?`)).respond((method, url) => {
    asked.push(new URL(url, 'http://localhost').searchParams);
    return [200, collection([])];
});

// Opens the picker of a filter (ng-model, within an element) and picks the choice named; the route's choices load as it
// first opens.
async function pick(page, model, choice, within = 'body') {
    page.act($ => $(`${within} [ng-model="${model}"] .ui-select-toggle`).trigger('click'));
    await new Promise(done => setTimeout(done, 10));
    page.act(() => { });
    const row = page.$(`${within} [ng-model="${model}"] .ui-select-choices-row:contains(${choice})`);
    assert.equal(row.length, 1, `${model}: ${choice}`);
    page.act(() => row.trigger('click'));
}

test('the custom fields, custom metadata, alarm plugins and search fields lists and a custom metadata\'s page send the choice of their type filter', async () => {
    for (const [name, route, model, choices, choice, param, value] of [
        ['customFields', 'CustomFields', 'filters.customFieldType', ['CustomFieldTypes', { CustomFieldTypeId: 3, Name: 'Lookup' }], 'Lookup', 'customFieldTypeId', '3'],
        ['customMetaDatas', 'CustomMetaDatas', 'filters.customMetaDataType', null, 'Number', 'dataType', '12'],
        ['customMetaData', 'CustomMetaDatas/Uses', 'filters.repositoryType', null, 'Message Type', 'repositoryTypes', '4'],
        ['alarmPlugins', 'Alarms', 'filters.monitorView', ['MonitorViews', { MonitorViewId: 4, Name: 'Queues' }], 'Queues', 'monitorViewId', '4'],
        ['searchFields', 'SearchFields', 'filters.searchFieldDataType', ['SearchFieldDataTypes', { SearchFieldDataTypeId: 2, Name: 'Decimal' }], 'Decimal', 'searchFieldDataTypeId', '2']]) {
        const asked = [];
        const page = open(name, $httpBackend => {
            asking(route, asked)($httpBackend);
            if (choices) $httpBackend.whenGET(`/api/${choices[0]}?numberOfItems=1000&page=1`).respond(collection([choices[1]]));
            $httpBackend.whenGET('/api/CustomMetaDatas/1').respond(collection([{ CustomMetaDataId: 1, Name: 'Cost centre', DataType: 3, CustomValues: [] }]));
            $httpBackend.whenGET(/.*/).respond(collection([])); // the page's other lists
        });
        page.flush();
        await pick(page, model, choice);
        assert.deepEqual(asked.map(query => query.get(param)), [null, value], name);
    }
});

test('the display fields modal of a monitor view lists the fields of the display field type chosen', async () => {
    const asked = [];
    const page = open('adminMonitorView', $httpBackend => {
        $httpBackend.whenGET('/api/MonitorViews/1').respond(collection([{ MonitorViewId: 1, Name: 'Queues', Roles: [], CustomizedColumns: [] }]));
        asking('DisplayFields', asked)($httpBackend);
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    page.act($ => $('#customized-tab button:contains(Edit)').trigger('click'));
    await pick(page, 'tableControl.table.all.filters.direction', 'Resource Dynamic Value');
    assert.deepEqual(asked.map(query => [query.get('viewType'), query.get('displayFieldType')]), [['128', null], ['128', '11']]);
});

test('the landscape status modal\'s Category and Application filters list 069\'s categories and applications as they open', async () => {
    const page = landscape('integrationLandscape', $httpBackend => {
        $httpBackend.whenGET('/api/Categories?numberOfItems=1000&page=1').respond(collection([{ CategoryId: 5, Name: 'Queues' }]));
        $httpBackend.whenGET('/api/Applications?numberOfItems=1000&page=1').respond(collection([{ ApplicationId: 3, Name: 'ERP' }]));
        $httpBackend.whenGET(/.*/).respond(collection([]));
    });
    page.flush();
    await pick(page, 'filters.category', 'Queues', '#landscapeStatusModal');
    await pick(page, 'filters.application', 'ERP', '#landscapeStatusModal');
    const scope = page.window.angular.element(page.window.document.getElementById('landscapeStatusModal')).scope();
    assert.deepEqual([scope.filters.category, scope.filters.application], [5, 3]);
});
