const test = require('node:test');
const assert = require('node:assert');
const { open, collection } = require('./page');

test('a saved map draws its items and the relations between them', () => {
    const map = open('map', $httpBackend => {
        $httpBackend.whenGET('/api/Maps/1/SearchMapRelations').respond(collection([{
            MapObjects: [{ Id: 2, Type: 2, Name: 'ERP' }, { Id: 1, Type: 3, Name: 'Order intake' }, { Id: 7, Type: 7, Name: 'Orders queue' }],
            MapRelations: [{ Id: 2, Type: 2, OtherId: 1, OtherType: 3, Label: 'has' }, { Id: 1, Type: 3, OtherId: 7, OtherType: 7, Label: 'receives from' }]
        }]));
    });
    map.flush();
    const nodes = map.$('.map-diagram-surface .map-node');
    assert.deepEqual(nodes.map((i, n) => map.$(n).text()).get(), ['ERP', 'Order intake', 'Orders queue']);
    const lines = map.$('.map-diagram-surface svg line');
    assert.deepEqual(lines.map((i, l) => map.$(l).attr('data-from') + '>' + map.$(l).attr('data-to')).get(), ['2_2>3_1', '3_1>7_7']);
    assert.equal(map.text('.map-diagram-surface svg text:last'), 'receives from');
    assert.match(map.text('[ng-show="loaded && sums.total>0"]'), /\(3\)/);
});
