// An integration's landscape (/Repository/IntegrationLandscape/{id}): the page's ng-init hands over the diagram's
// JSON (jsPlumb Toolkit's form: the systems as groups, the services and contracts as nodes, the connections as
// edges), drawn on the tab's surface as plain elements: a column per system with its nodes, the nodes of no system
// in a last column, an SVG line per edge. The search box lists the systems and nodes; the one picked is marked.
gallerelApp.controller('integrationLandscapeTabController', ['$scope', '$element', '$timeout', function ($scope, $element, $timeout) {
    $scope.toggleSearchBar = false;
    $scope.$search = { model: null, values: [] };
    var width = 220, gap = 60, row = 56;

    // ng-init sets preinit after the controller is made.
    $scope.$watch('preinit', function (preinit) {
        if (preinit) $timeout(function () { draw(preinit.inData); });
    });

    $scope.$watch('$search.model', function (item) {
        $element.find('.landscape-found').removeClass('landscape-found');
        if (item) $element.find('[data-id="' + item.id + '"]').addClass('landscape-found');
    });

    function draw(inData) {
        var json = inData.jsPlumbJson || {}, groups = (json.groups || []).slice(), nodes = json.nodes || [];
        var surface = $element.find('#' + inData.container).empty();
        var loose = nodes.filter(function (n) { return !groups.some(function (g) { return g.id === n.group; }); });
        if (loose.length) groups.push({ id: null, name: '' });
        var at = {}, height = 0;
        groups.forEach(function (group, i) {
            var left = i * (width + gap), members = group.id === null ? loose : nodes.filter(function (n) { return n.group === group.id; });
            var box = $('<div class="landscape-group">').attr('data-id', group.id).css({ position: 'absolute', left: left, top: 0, width: width, height: row * (members.length + 1) }).appendTo(surface);
            $('<div class="landscape-group-name font-weight-bold">').text(group.name || '').appendTo(box);
            members.forEach(function (node, j) {
                at[node.id] = { x: left + width / 2, y: row * (j + 1) + row / 2 };
                $('<div class="landscape-node border rounded bg-white">').attr({ 'data-id': node.id, 'data-type': node.type }).text(node.name)
                    .css({ position: 'absolute', left: 10, top: row * (j + 1), width: width - 20 }).appendTo(box);
            });
            height = Math.max(height, row * (members.length + 1));
        });
        var svg = $(document.createElementNS('http://www.w3.org/2000/svg', 'svg')).attr({ 'class': 'landscape-edges', width: groups.length * (width + gap), height: height })
            .css({ position: 'absolute', left: 0, top: 0, 'pointer-events': 'none' }).prependTo(surface);
        (json.edges || []).forEach(function (edge) {
            var from = at[edge.source], to = at[edge.target];
            if (!from || !to) return;
            $(document.createElementNS('http://www.w3.org/2000/svg', 'line')).attr({ x1: from.x, y1: from.y, x2: to.x, y2: to.y, stroke: '#6c757d', 'data-from': edge.source, 'data-to': edge.target }).appendTo(svg);
        });
        surface.css({ position: 'relative', height: height });
        $scope.$search.values = groups.filter(function (g) { return g.id; }).concat(nodes).map(function (item) { return { id: item.id, name: item.name }; });
    }
}]);
