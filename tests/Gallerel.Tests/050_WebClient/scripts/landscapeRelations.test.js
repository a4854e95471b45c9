const test = require('node:test');
const assert = require('node:assert');
const { collection, landscape } = require('./page');

// On integration 7's landscape: contract 81 to service 71, 71 to 72 (Webshop), 72 to 73 (ERP).
function open(answer) {
    const put = {};
    const page = landscape('integrationLandscape', $httpBackend => {
        answer($httpBackend);
        $httpBackend.whenGET(/\/api\/(Services|Contracts)\/RelatedInOtherIntegrations/).respond(collection([false]));
        $httpBackend.whenGET(/\/api\/Resources\/StatusByServiceIds/).respond(collection([{}]));
        $httpBackend.whenGET('/api/Integrations/7').respond(collection([{ IntegrationId: 7, Services: [{ ServiceId: 71 }, { ServiceId: 72 }, { ServiceId: 73 }] }]));
        $httpBackend.whenPUT(/\/api\/\w+\/\d+$/).respond((m, url, data) => { put[url] = JSON.parse(data); return [200, collection([put[url]])]; });
    });
    page.flush();
    page.put = put;
    page.relations = () => page.$('.landscape-relations path[data-from]').map((i, p) => p.getAttribute('data-from') + '>' + p.getAttribute('data-to')).get();
    return page;
}
const wait = () => new Promise(resolve => setTimeout(resolve, 5));

test('a relation another integration also holds offers no Delete relation', () => {
    const page = open($httpBackend => $httpBackend.whenGET('/api/Services/RelatedInOtherIntegrations?integrationId=7&serviceIdA=71&serviceIdB=72').respond(collection([true])));
    const menus = page.$('.landscape-relation-menu');
    assert.deepEqual(menus.map((i, m) => page.$(m).find('[ng-click^="onRemoveConnection"]').length).get(), [1, 0, 1]);
    assert.match(menus.eq(1).find('.dropdown-item').attr('title'), /used in several Integrations/);
});

test("a service's Quick Edit to another Direction, confirmed, puts it without its relations and takes them off the landscape", () => {
    const page = open($httpBackend => {
        $httpBackend.whenGET('/api/Systems?numberOfItems=1000&page=1').respond(collection([{ SystemId: 2, Name: 'Webshop' }]));
        $httpBackend.whenGET('/api/Services/72').respond(collection([{ ServiceId: 72, Name: 'Order to ERP', Direction: 1, System: { SystemId: 2 }, ServiceRelationsInbound: [{ ServiceId: 71 }], ServiceRelationsOutbound: [{ ServiceId: 73 }] }]));
    });
    const item = page.$('gallerel-toolbox-repository-item').filter((i, e) => page.$(e).find('.text').text().trim() === 'Order to ERP');
    page.act(() => item.find('[ng-click="editService(repositoryItem)"]').click());
    page.act($ => $('#EditServiceModalDirection option').filter((i, o) => $(o).text() === 'Two Way Receive').prop('selected', true).parent().trigger('change'));
    assert.ok(page.$('#ConfirmModalChangeDirection').hasClass('show'));
    page.act($ => $('#ConfirmModalChangeDirection [ng-click="changeDirectionOfService()"]').click());
    page.act($ => $('#EditServiceModal [ng-click="save()"]').click());
    const saved = page.put['/api/Services/72'];
    assert.deepEqual([saved.Direction, saved.ServiceRelationsInbound, saved.ServiceRelationsOutbound], [10, [], []]);
    assert.deepEqual(page.relations(), ['contractId_81>serviceId_71']);
});

test("a service chosen in a system's add menu has its relations with the landscape's items drawn", async () => {
    const page = open($httpBackend => $httpBackend.whenGET(/\/api\/Services\?direction=0&filter=\w*&numberOfItems=25&page=1&systemId=3/)
        .respond(collection([{ ServiceId: 76, Name: 'ERP invoice inbox', Direction: 0, ServiceRelationsInbound: [{ ServiceId: 72 }] }])));
    page.act($ => $('.landscape-add').eq(1).find('[ng-click="addRepositoryItem(systemGroup, \'service\', 0)"]').click());
    page.act($ => $('.landscape-canvas .ui-select-container .ui-select-match > span').click());
    page.act($ => $('.landscape-canvas input.ui-select-search').val('invoice').trigger('input'));
    await wait();
    page.act(() => {});
    page.act($ => $('.landscape-canvas .ui-select-choices-row').eq(0).click());
    await wait(); // ui-select's on-select runs in a $timeout
    page.act(() => {});
    assert.deepEqual(page.put['/api/Integrations/7'].Services.map(s => s.ServiceId), [71, 72, 73, 76]);
    assert.deepEqual(page.relations(), ['contractId_81>serviceId_71', 'serviceId_71>serviceId_72', 'serviceId_72>serviceId_73', 'serviceId_72>serviceId_76']);
});
