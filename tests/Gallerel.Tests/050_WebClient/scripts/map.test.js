const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('a saved map draws its items and the relations between them, and Load more appends the next page', () => {
    const map = open('map', $httpBackend => {
        $httpBackend.whenGET('/api/Maps/1/SearchMapRelations?numberOfItems=100&page=1').respond(collection([{
            MapObjects: [{ Id: 2, Type: 2, Name: 'ERP' }, { Id: 1, Type: 3, Name: 'Order intake' }, { Id: 7, Type: 7, Name: 'Orders queue' }],
            MapRelations: [{ Id: 2, Type: 2, OtherId: 1, OtherType: 3, Label: 'has' }, { Id: 1, Type: 3, OtherId: 7, OtherType: 7, Label: 'receives from' }]
        }], 4));
        $httpBackend.whenGET('/api/Maps/1/SearchMapRelations?numberOfItems=100&page=2').respond(collection([{ MapObjects: [{ Id: 3, Type: 1, Name: 'Order flow' }], MapRelations: [] }], 4));
    });
    map.flush();
    const nodes = () => map.$('.map-diagram-surface .map-node').map((i, n) => map.$(n).text()).get();
    assert.deepEqual(nodes(), ['ERP', 'Order intake', 'Orders queue']);
    const lines = map.$('.map-diagram-surface svg line');
    assert.deepEqual(lines.map((i, l) => map.$(l).attr('data-from') + '>' + map.$(l).attr('data-to')).get(), ['2_2>3_1', '3_1>7_7']);
    assert.equal(map.text('.map-diagram-surface svg text:last'), 'receives from');
    assert.match(map.text('[ng-show="loaded && sums.total>0"]'), /\(3\)/);
    assert.match(map.text('.pagination-pill'), /3 of 4 items visible/);
    map.act($ => $('.pagination-pill button').click());
    assert.deepEqual(nodes(), ['ERP', 'Order intake', 'Orders queue', 'Order flow']);
});

test('the map edit page searches with its toolbar settings, item types and filter clauses, and saves them with the map', () => {
    const searches = [], saved = [];
    const ops = [{ MathematicalOperatorId: 1, DisplayName: 'Equals', Operator: '=' }, { MathematicalOperatorId: 2, DisplayName: 'Not equals', Operator: '<>' }];
    const map = open('mapEdit', $httpBackend => {
        $httpBackend.whenGET('/api/Maps/1').respond(collection([{ MapId: 1, Name: 'Order landscape', SelectedMapTypes: [2, 3], SelectedRelations: [{ Item1: 2, Item2: 3 }], SearchDepth: 3, FilterGroups: [] }]));
        $httpBackend.whenGET('/api/Maps/GetMapStructure').respond(collection([{ AllRelations: [{ Item1: 2, Item2: 3 }, { Item1: 3, Item2: 7 }], DefaultRelations: [], DefaultMapTypes: [2, 3, 7] }]));
        $httpBackend.whenGET('/api/Maps/GetMapifyFields').respond(collection([{ Name: 'Name', MapifyField: { MapifyFieldId: 5, Name: 'Name', DisplayName: 'Name', MathematicalOperators: ops } }]));
        $httpBackend.whenPOST('/api/Maps/SearchMapRelations').respond((m, u, data) => {
            searches.push(JSON.parse(data));
            return [200, collection([{ MapObjects: [{ Id: 2, Type: 2, Name: 'ERP' }, { Id: 1, Type: 3, Name: 'Order intake' }], MapRelations: [] }])];
        });
        $httpBackend.whenPUT('/api/Maps/1').respond((m, u, data) => { saved.push(JSON.parse(data)); return [200, collection([JSON.parse(data)])]; });
    });
    map.flush();
    assert.deepEqual([searches.length, searches[0].SelectedMapTypes.sort(), searches[0].SelectedRelations, searches[0].SearchDepth, searches[0].IncludeRelated],
        [1, [2, 3], [{ Item1: 2, Item2: 3 }], 3, false]);
    // Include Related, a depth (one below 1 becomes 1 on leaving it), End Points in the Items menu, Search.
    map.act($ => $('#repository-map-toolbar [ng-click="toggleSetting(\'includeRelated\')"]').click());
    map.act($ => $('#repository-map-toolbar input[ng-model="settings.searchDepth"]').val('0').trigger('input').trigger('blur'));
    assert.equal(map.$('#repository-map-toolbar input[ng-model="settings.searchDepth"]').val(), '1');
    map.act($ => $('#repository-map-toolbar input[ng-model="settings.searchDepth"]').val('2').trigger('input'));
    map.act($ => $('[ng-repeat="e in enumOrdered"][title="End Point"]').click());
    map.act($ => $('#repository-map-toolbar [ng-click="doSearch()"]').click());
    assert.deepEqual([searches[1].SelectedMapTypes.sort(), searches[1].SearchDepth, searches[1].IncludeRelated], [[2, 3, 7], 2, true]);
    // A node's Filter menu: Exclude Name searches with the clause Name <> ERP, which the clause table then shows.
    map.act($ => $('.map-node[data-key="2_2"]').trigger('contextmenu'));
    map.act($ => $('[ng-click="canExclude && excludeName($event)"]').click());
    assert.deepEqual(searches[2].FilterGroups, [{ LogicalOperatorId: 1, DisplayOrder: 0, FilterGroups: [], Filters: [{ FilterType: 20, MapifyFieldId: 5, MathematicalOperatorId: 2, LogicalOperatorId: 1, Value: 'ERP', DisplayOrder: 0 }] }]);
    assert.match(map.text('.clauses-query'), /Name Not equals ERP/);
    map.act($ => $('[ng-click="filterGroupHelper.insert()"]').click());
    assert.equal(map.$('.clause-row[data-idx]').length, 2);
    map.act($ => $('button[ng-click="save()"]:first').click());
    assert.deepEqual([saved[0].Name, saved[0].IncludeRelated, saved[0].SearchDepth, saved[0].FilterGroups[0].Filters[0].Value], ['Order landscape', true, 2, 'ERP']);
});
