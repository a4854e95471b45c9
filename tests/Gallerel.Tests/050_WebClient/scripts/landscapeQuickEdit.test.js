const test = require('node:test');
const assert = require('node:assert');
const { collection, landscape } = require('./page');

// On integration 7's landscape: 71 and 72 in the Webshop (system 2), 73 in the ERP (3).
function open() {
    const put = {};
    const page = landscape('integrationLandscape', $httpBackend => {
        $httpBackend.whenGET(/\/api\/(Services|Contracts)\/RelatedInOtherIntegrations/).respond(collection([false]));
        $httpBackend.whenGET(/\/api\/Resources\/StatusByServiceIds/).respond(collection([{}]));
        $httpBackend.whenGET('/api/Systems?numberOfItems=1000&page=1').respond(collection([{ SystemId: 2, Name: 'Webshop' }, { SystemId: 3, Name: 'ERP' }]));
        $httpBackend.whenGET('/api/Services/72').respond(collection([{ ServiceId: 72, Name: 'Order to ERP', Direction: 1, System: { SystemId: 2, Name: 'Webshop' }, ServiceRelationsInbound: [{ ServiceId: 71 }], ServiceRelationsOutbound: [{ ServiceId: 73 }] }]));
        $httpBackend.whenPUT(/\/api\/\w+\/\d+$/).respond((m, url, data) => { put[url] = JSON.parse(data); return [200, collection([put[url]])]; });
    });
    page.flush();
    page.put = put;
    // Service 72's Quick Edit, its select set to the option of that text.
    page.quickEdit = (select, text) => {
        const item = page.$('gallerel-toolbox-repository-item').filter((i, e) => page.$(e).find('.text').text().trim() === 'Order to ERP');
        page.act(() => item.find('[ng-click="editService(repositoryItem)"]').click());
        page.act($ => $(select + ' option').filter((i, o) => $(o).text() === text).prop('selected', true).parent().trigger('change'));
    };
    return page;
}

test("a service's Direction confirm closed with its × puts the old Direction back, and Save keeps the relations", () => {
    const page = open();
    page.quickEdit('#EditServiceModalDirection', 'Two Way Receive');
    page.act($ => $('#ConfirmModalChangeDirection .close').click());
    page.act($ => $('#EditServiceModal [ng-click="save()"]').click());
    const saved = page.put['/api/Services/72'];
    assert.deepEqual([saved.Direction, saved.ServiceRelationsInbound, saved.ServiceRelationsOutbound], [1, [{ ServiceId: 71 }], [{ ServiceId: 73 }]]);
});

test('an open relation menu lies above the systems\' add buttons', () => {
    const page = open();
    const menu = page.$('.landscape-relation-menu')[1], add = page.$('.landscape-add')[0];
    menu.dispatchEvent(new page.window.MouseEvent('mouseover', { bubbles: true }));
    const z = element => Number(page.window.getComputedStyle(element).zIndex);
    assert.ok(z(menu) > z(add), z(menu) + ' over ' + z(add));
});

test("a service's Quick Edit to another System, confirmed, puts its node in that system's box", () => {
    const page = open();
    page.quickEdit('#EditServiceModalSystem', 'ERP');
    page.act($ => $('#ConfirmModalChangeSystem [ng-click="changeSystemOfService()"]').click());
    page.act($ => $('#EditServiceModal [ng-click="save()"]').click());
    const box = element => ['left', 'top', 'width', 'height'].map(p => parseFloat(element.style[p]));
    const [x, y] = box(page.$('gallerel-toolbox-repository-item').filter((i, e) => page.$(e).find('.text').text().trim() === 'Order to ERP')[0]);
    const [left, top, width, height] = box(page.$('gallerel-toolbox-system').filter((i, e) => page.$(e).find('.group-container-title').text().trim() === 'ERP')[0]);
    assert.ok(x >= left && y >= top && x + 220 <= left + width && y + 40 <= top + height, [x, y] + ' in ' + [left, top, width, height]);
});
