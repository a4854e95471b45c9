const test = require('node:test');
const assert = require('node:assert');
const { open, collection, rendered } = require('./page');

// The page's own controllers that other scripts bring, where those are not written yet.
const standIn = names => window => {
    const app = window.angular.module('gallerelApp');
    for (const name of names)
        if (!app._invokeQueue.some(q => q[1] === 'register' && q[2][0] === name)) app.controller(name, ['$scope', $scope => { $scope.init = () => {}; }]);
};

test('an end point\'s page shows its direction in the repository item panel', () => {
    // The page's own calls stay unanswered: the panel binds what the server wrote.
    const page = open('endPoint', $httpBackend => $httpBackend.whenGET(/./).respond(collection([])), standIn(['endPointViewController']));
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
        $httpBackend.whenGET('/api/LogViews/1').respond(collection([{ LogViewId: 1, Name: 'Orders', GroupByFields: [] }]));
        $httpBackend.whenGET('/Log/FlowSearchForm/1?bpmId=2').respond(rendered('bpmSearchForm'));
        $httpBackend.whenGET(/^\/api\/(Services\/GetByServiceIds|Domains\/GetByDomainIds|Resources\/StatusByServiceIds)\?/).respond(collection([]));
        $httpBackend.whenGET(/^\/api\/Search\/FlowSearch\?/).respond((method, url) => {
            searches.push(Object.fromEntries(new URL(url, 'http://localhost').searchParams));
            return [200, collection([{ Service: { ServiceId: 3, Name: 'Order intake' }, Event: { EventId: 'e1', LogText: 'Order 4711 received' }, TotalNumberOfEvents: 2, Events: [] }])];
        });
    }, window => { // the BPM is drawn (EJ2), measuring its texts where jsdom has no layout
        window.HTMLCanvasElement.prototype.getContext = () => new Proxy({ measureText: text => ({ width: 7 * String(text).length }) }, { get: (context, key) => key in context ? context[key] : () => { } });
        window.SVGElement.prototype.getBBox = function () { return { x: 0, y: 0, width: 7 * this.textContent.length, height: 14 }; };
    });
    page.flush();
    assert.equal(page.text('strong[ng-bind="bpmSearch.logView.Name"]'), 'Orders');
    assert.equal(page.$('.bpm-search-form-host form.bpm-search-form').length, 1);
    page.act(() => page.submit('.bpm-search-form'));
    assert.deepEqual(searches.map(s => [s.logViewId, s.serviceIds, s.getServicesByTransportContracts, JSON.parse(s.searchJson).NumberOfItems]), [['1', '3,4', 'true', 50]]);
    assert.match(page.text('.bpm-log-view tbody.border-top'), /Order intake.*Order 4711 received/);
    assert.ok(!page.$('button[ng-click="bpmSearch.expand()"]').hasClass('ng-hide'));
});
