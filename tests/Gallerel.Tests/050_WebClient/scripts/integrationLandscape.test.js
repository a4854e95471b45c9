const test = require('node:test');
const assert = require('node:assert');
const { collection, landscape } = require('./page');

const positions = saved => JSON.parse(saved.Positions).map(p => [p.type, p.id, p.x, p.y]);
const drag = (page, element, dx, dy) => page.act($ => {
    $(element).trigger($.Event('mousedown', { which: 1, clientX: 0, clientY: 0 }));
    $(page.window.document).trigger($.Event('mousemove', { clientX: dx, clientY: dy })).trigger('mouseup');
});

test('an integration landscape draws its systems, their services and contracts and the relations; dragged, Save puts the positions', () => {
    const saved = [];
    const page = landscape('integrationLandscape', $httpBackend => {
        $httpBackend.whenGET('/api/Resources/StatusByServiceIds?ids=71,72,73').respond(collection([{ 71: 0, 72: 2 }]));
        $httpBackend.whenGET(/\/api\/(Services|Contracts)\/RelatedInOtherIntegrations/).respond(collection([false]));
        $httpBackend.whenGET('/api/Services/72').respond(collection([{ ServiceId: 72, Resources: [{ ResourceId: 5, Name: 'ERP inbound queue', MonitorAgent: { Name: 'MSMQ agent' } }] }]));
        $httpBackend.whenPUT('/api/Integrations/7/IntegrationLandscape').respond((m, u, data) => { saved.push(JSON.parse(data)); return [200, collection([{}])]; });
    });
    page.flush();
    const texts = selector => page.$(selector).map((i, e) => page.$(e).text().trim()).get();
    assert.deepEqual(texts('gallerel-toolbox-system .group-container-title'), ['Webshop', 'ERP']);
    assert.deepEqual(texts('gallerel-toolbox-repository-item .toolbox-item-title .text'), ['Order schema', 'Order intake', 'Order to ERP', 'ERP order inbox']);
    assert.deepEqual(page.$('.landscape-relations path[data-from]').map((i, p) => p.getAttribute('data-from') + '>' + p.getAttribute('data-to')).get(),
        ['contractId_81>serviceId_71', 'serviceId_71>serviceId_72', 'serviceId_72>serviceId_73']);
    const item = name => page.$('gallerel-toolbox-repository-item').filter((i, e) => page.$(e).find('.text').text().trim() === name);
    // Order intake where its saved landscape put it within the Webshop (20, 20); Order to ERP below it.
    assert.deepEqual([item('Order intake').css('left'), item('Order intake').css('top'), item('Order to ERP').css('top')], ['35px', '120px', '170px']);

    drag(page, item('Order to ERP'), 100, 30);
    drag(page, page.$('gallerel-toolbox-system:last'), 50, 10);
    assert.equal(page.$('.landscape-relations path[data-to="serviceId_73"]').attr('d').split(' ')[0], 'M355,220');
    page.act($ => $('button[ng-click="save()"]').click());
    assert.deepEqual(positions(saved[0]), [[16, 2, 20, 20], [16, 3, 420, 30], [32, 81, 15, 40], [2, 71, 15, 100], [2, 72, 115, 180], [2, 73, 15, 40]]);
    assert.deepEqual([JSON.parse(saved[0].Positions)[0].w, saved[0].DisplayMode], [350, 0]);

    // The search marks the item found; an item's status opens the status modal on its resources.
    const scope = page.window.angular.element('.landscape-canvas').scope();
    page.act(() => { scope.$search.model = scope.$search.values.find(v => v.name === 'ERP order inbox'); });
    assert.ok(item('ERP order inbox').hasClass('landscape-found'));
    assert.ok(page.$('.landscape-status').eq(2).hasClass('text-danger'));
    page.act($ => $('.landscape-status').eq(2).click());
    assert.match(page.text('#landscapeStatusModal'), /Resources for the 'Order to ERP' Service.*ERP inbound queue/);
});

test('an integration whose services are in no system draws them outside any system and saves their positions on the canvas', () => {
    const saved = [];
    const page = landscape('integrationLandscapeNoSystems', $httpBackend => {
        $httpBackend.whenGET('/api/Resources/StatusByServiceIds?ids=74').respond(collection([{}]));
        $httpBackend.whenPUT('/api/Integrations/8/IntegrationLandscape').respond((m, u, data) => { saved.push(JSON.parse(data)); return [200, collection([{}])]; });
    });
    page.flush();
    assert.equal(page.$('gallerel-toolbox-system').length, 0);
    drag(page, page.$('gallerel-toolbox-repository-item'), 10, -50);
    page.act($ => $('button[ng-click="save()"]').click());
    assert.deepEqual(positions(saved[0]), [[2, 74, 30, 0]]);
});
