const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

// The request's query, as the page's script sent it.
const query = url => new URL(url, 'http://localhost').searchParams;

// The page's item panel (Log/Tabs/RepositoryBaseItemPanel) names repositoryBaseItemPanelController: an empty one where
// no script of the bundles defines it.
const panel = window => {
    if (!window.angular.module('gallerelApp')._invokeQueue.some(call => call[1] === 'register' && call[2][0] === 'repositoryBaseItemPanelController'))
        window.gallerelApp.controller('repositoryBaseItemPanelController', function () { });
};

test('an end point\'s page shows its services and the message types recorded on it, filtered by name', () => {
    const asked = [];
    const page = open('endPoint', $httpBackend => {
        $httpBackend.whenGET('/api/EndPoints/1').respond(collection([{ EndPointId: 1, Name: 'Orders queue', Services: [{ ServiceId: 3, Name: 'Order intake' }] }]));
        $httpBackend.whenGET('/api/EndPoints/1/c4usage').respond(collection([{ C4DiagramId: 2, Name: 'Order context' }]));
        $httpBackend.whenGET(/^\/api\/EndPoints\/1\/LogPoints\?/).respond((method, url) => {
            asked.push(query(url).get('Filter'));
            return [200, collection([{ MessageType: { MessageTypeId: 4, Name: 'Order', DaysToKeepEvents: 30 }, FirstSeen: '2026-12-18T10:00:00+00:00', LastSeen: '2026-12-18T11:00:00+00:00', Count: 12 }])];
        });
    }, panel);
    page.flush();
    assert.match(page.text('[ng-controller="endPointViewController"] li[ng-repeat="item in endPoint.Services"]'), /Order intake/);
    assert.match(page.text('li[ng-repeat="item in c4Usages"]'), /Order context/);
    const row = page.text('[ng-controller="endPointStatisticsController"] tr[ng-repeat="logPoint in $data"]');
    assert.match(row, /Order 30 .* 12$/);
    page.act($ => $('[ng-controller="endPointStatisticsController"] input[ng-model="filters.filter"]').val('Ord').trigger('input'));
    assert.deepEqual(asked, ['', 'Ord']);
});

test('a custom metadata\'s page lists the items that use it, and those with the values picked', () => {
    const filters = [];
    const page = open('customMetaData', $httpBackend => {
        $httpBackend.whenGET('/api/CustomMetaDatas/1').respond(collection([{ CustomMetaDataId: 1, Name: 'Cost centre', DataType: 3, CustomValues: [{ CustomValueId: 5, Value: 'CC-100' }] }]));
        $httpBackend.whenGET(/^\/api\/CustomMetaDatas\/Uses\?/).respond((method, url) => {
            filters.push(JSON.parse(query(url).get('customMetaDataFiltersJson')));
            return [200, collection([{ Id: 3, RepositoryType: 2, Name: 'Order intake', CustomMetaDatas: [{ CustomValues: [{ Value: 'CC-100' }] }] }], 1)];
        });
    });
    page.flush();
    assert.match(page.text('tr[ng-repeat^="item in $data"]'), /Order intake.*CC-100/);
    page.act(() => {
        const scope = page.window.angular.element(page.window.document.querySelector('[ng-controller="customMetaDataViewController"]')).scope();
        scope.filters.customMetaDatas[0].Values.push({ CustomValueId: 5, Value: 'CC-100' });
        scope.optionChange(scope.filters.customMetaDatas[0], scope.OPTIONS.INVERT);
    });
    assert.deepEqual(filters, [[{ CustomMetaDataId: 1, Options: 2 }], [{ CustomMetaDataId: 1, Options: 1, Value: 'CC-100' }]]);
});

test('the Port page lists the uploaded export files, deletes one, and uploads an export file', async () => {
    const deleted = [], uploaded = [];
    const page = open('port', $httpBackend => {
        $httpBackend.whenGET(/^\/api\/Port\?/).respond(collection([{ PortId: 7, Name: 'Export from test', Version: '5.0', SourceCustomer: 'Test', SourceEnvironment: 'Prod', IsDeleted: false, Created: '2026-12-18T10:00:00+00:00' }]));
        $httpBackend.whenDELETE('/api/Port/7').respond(() => { deleted.push(7); return [200, collection([])]; });
        $httpBackend.whenPOST('/api/Port/Upload').respond((method, url, data) => { uploaded.push(JSON.parse(data)); return [200, collection([])]; });
    });
    page.flush();
    const row = page.$('tr[ng-repeat="port in $data"]');
    assert.match(row.text().replace(/\s+/g, ' '), /Export from test .*5\.0 Test \| Prod/);
    assert.equal(row.find('a[href="/Import?portId=7"]').length, 2);
    page.act($ => row.find('a:contains(Delete)').trigger('click'));
    page.act($ => $('#ConfirmModalDelete button:contains(Yes)').trigger('click'));
    assert.deepEqual(deleted, [7]);

    const upload = page.window.angular.element(page.window.document.querySelector('[ng-controller="portUploadController"]')).scope();
    // ngf-drop-available sets dropSupported in a browser that drops files (jsdom does not).
    page.act(() => upload.dropSupported = true);
    page.act(() => upload.onFileSelect([new page.window.File(['{"Description":"Orders","Parcels":[]}'], 'export.json', { type: 'application/json' })]));
    assert.match(page.text('#upload-tab'), /File Name: export\.json/);
    page.act($ => $('#upload-tab button:contains(Upload)').trigger('click'));
    // jsdom reads the file in its own time.
    for (let i = 0; i < 100 && !uploaded.length; i++) {
        await new Promise(resolve => setTimeout(resolve, 20));
        page.flush();
    }
    assert.deepEqual(uploaded, [{ Description: 'Orders', Parcels: [] }]);
    assert.equal(upload.selectedFile, null);
});
