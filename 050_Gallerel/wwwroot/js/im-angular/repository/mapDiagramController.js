// The map diagram (Views/Repository/MapDiagram): the items and relations of the manager's saved map, from
// api/Maps/{id}/SearchMapRelations, drawn on the diagram's surface as plain elements: a node per item on a
// circle, a line per relation with its label.
gallerelApp.controller('mapDiagramController', ['$scope', '$element', 'webApiService', function ($scope, $element, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.loaded = false;
    $scope.sums = { total: 0 };

    $scope.init = function (manager, editable, contractsEnabled, mapTypes, mapifyMode) {
        $scope.editable = editable;
        $scope.mapifyMode = mapifyMode;
        $scope.mapTypes = mapTypes;
        if (manager && manager.mapId != null) load(manager.mapId);
    };

    function load(mapId) {
        $scope.loading = true;
        webApiService.get('api/Maps/' + mapId + '/SearchMapRelations', null, $scope.apiCalls).then(function (result) {
            var map = result.items[0] || {};
            var key = function (type, id) { return type + '_' + id; };
            $scope.nodes = (map.MapObjects || []).map(function (o) { return { key: key(o.Type, o.Id), id: o.Id, type: o.Type, name: o.Name }; });
            $scope.edges = (map.MapRelations || []).map(function (r) { return { from: key(r.Type, r.Id), to: key(r.OtherType, r.OtherId), label: r.Label || '' }; });
            $scope.sums.total = $scope.nodes.length;
            draw();
        })['finally'](function () {
            $scope.loading = false;
            $scope.loaded = true;
        });
    }

    function draw() {
        var surface = $element.find('.map-diagram-surface');
        surface.find('.map-node, .map-edges').remove();
        var size = 160 + 40 * $scope.nodes.length, centre = size / 2, radius = size / 2 - 80;
        var at = {};
        $scope.nodes.forEach(function (node, i) {
            var angle = 2 * Math.PI * i / $scope.nodes.length;
            at[node.key] = { x: centre + radius * Math.cos(angle), y: centre + radius * Math.sin(angle) };
            $('<div class="map-node">').attr('data-key', node.key).text(node.name)
                .css({ position: 'absolute', left: at[node.key].x, top: at[node.key].y, transform: 'translate(-50%, -50%)' }).appendTo(surface);
        });
        var svg = $(document.createElementNS('http://www.w3.org/2000/svg', 'svg')).attr({ 'class': 'map-edges', width: size, height: size })
            .css({ position: 'absolute', left: 0, top: 0, 'pointer-events': 'none' }).prependTo(surface);
        $scope.edges.forEach(function (edge) {
            var from = at[edge.from], to = at[edge.to];
            if (!from || !to) return;
            var line = document.createElementNS('http://www.w3.org/2000/svg', 'line');
            $(line).attr({ x1: from.x, y1: from.y, x2: to.x, y2: to.y, stroke: '#6c757d', 'data-from': edge.from, 'data-to': edge.to }).appendTo(svg);
            var label = document.createElementNS('http://www.w3.org/2000/svg', 'text');
            $(label).attr({ x: (from.x + to.x) / 2, y: (from.y + to.y) / 2 }).text(edge.label).appendTo(svg);
        });
    }
}]);
