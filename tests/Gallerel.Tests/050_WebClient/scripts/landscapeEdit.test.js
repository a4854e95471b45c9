const test = require('node:test');
const assert = require('node:assert');
const { collection, landscape } = require('./page');

// Integration 7's landscape: Webshop (2) with contract 81 and services 71, 72; ERP (3) with 73.
const integration = { IntegrationId: 7, Name: 'Webshop orders', Services: [{ ServiceId: 71 }, { ServiceId: 72 }, { ServiceId: 73 }], Contracts: [{ ContractId: 81 }] };
function open(answer) {
    const put = {};
    const page = landscape('integrationLandscape', $httpBackend => {
        $httpBackend.whenGET(/\/api\/Resources\/StatusByServiceIds/).respond(collection([{}]));
        $httpBackend.whenGET(/\/api\/(Services|Contracts)\/RelatedInOtherIntegrations/).respond(collection([false]));
        $httpBackend.whenGET('/api/Integrations/7').respond(() => [200, collection([JSON.parse(JSON.stringify(integration))])]);
        $httpBackend.whenPUT(/\/api\/\w+\/\d+$/).respond((m, url, data) => { put[url] = JSON.parse(data); return [200, collection([put[url]])]; });
        answer($httpBackend);
    });
    page.flush();
    page.put = put;
    page.item = name => page.$('gallerel-toolbox-repository-item').filter((i, e) => page.$(e).find('.text').text().trim() === name);
    page.names = () => page.$('gallerel-toolbox-repository-item .toolbox-item-title .text').map((i, e) => page.$(e).text().trim()).get();
    return page;
}
const wait = () => new Promise(resolve => setTimeout(resolve, 5));

test("the landscape's menus: Remove puts the integration without the item, Delete relation takes a contract's service off, a system's add menu's picker creates a service that joins the integration", async () => {
    const posted = [];
    const page = open($httpBackend => {
        $httpBackend.whenGET('/api/Contracts/81').respond(collection([{ ContractId: 81, Name: 'Order schema', Service: { ServiceId: 71 } }]));
        $httpBackend.whenGET('/api/Services?direction=0&filter=Order+returns&numberOfItems=25&page=1&systemId=2').respond(collection([]));
        $httpBackend.whenPOST('/api/Services').respond((m, u, data) => { posted.push(JSON.parse(data)); return [200, collection([{ ServiceId: 75, Name: 'Order returns', Direction: 0 }])]; });
    });
    page.act(() => page.item('Order to ERP').find('[ng-click="removeRepositoryItemFromIntegration(repositoryItem)"]').click());
    assert.deepEqual(page.put['/api/Integrations/7'].Services, [{ ServiceId: 71 }, { ServiceId: 73 }]);
    assert.deepEqual(page.names(), ['Order schema', 'Order intake', 'ERP order inbox']);

    page.act($ => $('.landscape-relation-menu').eq(0).find('[ng-click^="onRemoveConnection"]').click());
    assert.deepEqual([page.put['/api/Contracts/81'].Service, page.$('.landscape-relations path[data-from]').length], [null, 0]);

    page.act($ => $('.landscape-add').eq(0).find('[ng-click="addRepositoryItem(systemGroup, \'service\', 0)"]').click());
    page.act($ => $('.landscape-canvas .ui-select-container .ui-select-match > span').click());
    page.act($ => $('.landscape-canvas input.ui-select-search').val('Order returns').trigger('input'));
    await wait();
    page.act(() => {});
    assert.match(page.text('.ui-select-no-choice'), /Order returns as a new Service .* System Webshop/);
    page.act($ => $('.ui-select-no-choice button').click());
    assert.deepEqual(posted, [{ Name: 'Order returns', Direction: 0, System: { SystemId: 2, Name: 'Webshop' } }]);
    assert.deepEqual(page.put['/api/Integrations/7'].Services.map(s => s.ServiceId), [71, 72, 73, 75]);
    assert.deepEqual(page.names(), ['Order schema', 'Order intake', 'ERP order inbox', 'Order returns']);
});

test("a service's Quick Edit puts the name typed in its form, and the node shows it", () => {
    const page = open($httpBackend => {
        $httpBackend.whenGET('/api/Systems?numberOfItems=1000&page=1').respond(collection([{ SystemId: 2, Name: 'Webshop' }]));
        $httpBackend.whenGET('/api/Services/71').respond(collection([{ ServiceId: 71, Name: 'Order intake', Direction: 0, System: { SystemId: 2 } }]));
    });
    page.act(() => page.item('Order intake').find('[ng-click="editService(repositoryItem)"]').click());
    page.act($ => $('#EditServiceModal input[name="Name"]').val('Order reception').trigger('input'));
    page.act($ => $('#EditServiceModal [ng-click="save()"]').click());
    assert.deepEqual([page.put['/api/Services/71'].Name, page.put['/api/Services/71'].System.SystemId], ['Order reception', 2]);
    assert.deepEqual(page.names().slice(0, 2), ['Order schema', 'Order reception']);
});

test("the integration's Quick Edit with its name emptied puts nothing and says a name is required", () => {
    const page = open($httpBackend => {});
    page.act($ => $('[ng-click="editIntegrationManager.editIntegration({IntegrationId: 7})"]').click());
    page.act($ => $('#EditIntegrationModal input[name="Name"]').val('').trigger('input'));
    page.act($ => $('#EditIntegrationModal [ng-click="save()"]').click());
    assert.deepEqual(page.put, {});
    assert.match(page.text('#EditIntegrationModal'), /Name is required/);
});

test('Add C4 Diagrams posts the integration and the flags ticked to the set picked, and links to the set', () => {
    const posted = [];
    const page = open($httpBackend => {
        $httpBackend.whenGET('/api/C4DiagramSets?numberOfItems=-1&page=1').respond(collection([{ C4DiagramSetId: 5, Name: 'Order flows', DiagramMode: 0 }]));
        $httpBackend.whenPOST('/api/C4DiagramSets/5/generate-from-landscape').respond((m, u, data) => { posted.push(JSON.parse(data)); return [200, { Success: true, DiagramsCreated: 3, DiagramsUpdated: 0 }]; });
    });
    page.act($ => $('[data-testid="create-from-landscape-btn"]').click());
    page.act($ => $('#c4PickerStoredTable tbody tr').eq(0).click());
    page.act($ => { $('#CreateFromLandscapeModal input[name="GenerateDynamic"]').click(); $('#CreateFromLandscapeModal input[name="IncludeContracts"]').click(); });
    page.act($ => $('[ng-click="generateFromLandscape()"]').click());
    assert.deepEqual(posted, [{ IntegrationId: 7, GenerateSystemLandscape: true, GenerateContext: false, GenerateContainer: true, GenerateComponent: false, GenerateDynamic: false, IncludeContracts: true }]);
    assert.match(page.text('#CreateFromLandscapeModal .alert-success'), /3 created, 0 updated/);
    assert.equal(page.$('#CreateFromLandscapeModal .alert-success a').attr('href'), '/Repository/C4DiagramSetDetail/5');
});
