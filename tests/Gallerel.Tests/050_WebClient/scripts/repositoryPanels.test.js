const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

// The page's own controllers that other scripts bring, where those are not written yet.
const standIn = names => window => {
    const app = window.angular.module('gallerelApp');
    for (const name of names)
        if (!app._invokeQueue.some(q => q[1] === 'register' && q[2][0] === name)) app.controller(name, ['$scope', $scope => { $scope.init = () => {}; }]);
};

test('an integration\'s landscape draws its systems, services and their connection, and the search marks the one picked', () => {
    const page = open('landscape', () => { });
    page.injector.get('$timeout').flush();
    const surface = page.$('.landscape-surface#landscape_2');
    assert.equal(page.text('.landscape-group-name'), 'ERP');
    assert.deepEqual(surface.find('.landscape-node').map((i, n) => page.$(n).text()).get(), ['Receive orders', 'Send invoices']);
    assert.deepEqual(surface.find('svg line').map((i, l) => page.$(l).attr('data-from') + '>' + page.$(l).attr('data-to')).get(), ['serviceId_3>serviceId_4']);
    const scope = page.window.angular.element(surface).scope();
    assert.deepEqual(scope.$search.values.map(v => v.name), ['ERP', 'Receive orders', 'Send invoices']);
    page.act(() => { scope.$search.model = scope.$search.values[2]; });
    assert.equal(surface.find('.landscape-found').text(), 'Send invoices');
});

test('an end point\'s page shows its direction in the repository item panel', () => {
    const page = open('endPoint', () => { }, standIn(['endPointViewController']));
    const panel = page.$('[ng-controller="repositoryBaseItemPanelController"]');
    assert.equal(panel.length, 1);
    assert.match(panel.find('[title="Direction"]').text().replace(/\s+/g, ' '), /Receive/);
    assert.equal(panel.find('[title="Direction"] i.fa-arrow-right-to-bracket').length, 1);
});

test('a BPM\'s log search loads its Log View\'s form and searches that view for the BPM\'s services', () => {
    const searches = [];
    const page = open('bpmSearch', $httpBackend => {
        $httpBackend.whenGET('/api/BPMs/2').respond(collection([{ BPMId: 2, Name: 'Order to invoice', LogViews: [{ LogViewId: 1 }], Lanes: [{ Services: [{ ServiceId: 3 }, { ServiceId: 4 }] }] }]));
        $httpBackend.whenGET('/api/BPMs/2/LogViews').respond(collection([{ LogViewId: 1, Name: 'Orders' }]));
        $httpBackend.whenGET('/Log/FlowSearchForm/1?bpmId=2').respond(rendered('bpmSearchForm'));
        $httpBackend.whenGET(/^\/Log\/FlowSearch\?/).respond((method, url) => {
            searches.push(Object.fromEntries(new URL(url, 'http://localhost').searchParams));
            return [200, '<div class="found">2 events</div>'];
        });
    });
    page.flush();
    assert.equal(page.text('strong[ng-bind="bpmSearch.logView.Name"]'), 'Orders');
    assert.equal(page.$('.bpm-search-form-host form.bpm-search-form').length, 1);
    page.act(() => page.submit('.bpm-search-form'));
    assert.deepEqual(searches.map(s => [s.logViewId, s.serviceIds, JSON.parse(s.searchJson).NumberOfItems]), [['1', '3,4', 50]]);
    assert.equal(page.text('.bpm-log-view .found'), '2 events');
    assert.ok(!page.$('button[ng-click="bpmSearch.expand()"]').hasClass('ng-hide'));
});
