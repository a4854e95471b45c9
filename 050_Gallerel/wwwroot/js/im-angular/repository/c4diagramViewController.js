// A C4 diagram's page (/Repository/C4DiagramView/{id}): the diagram from api/C4Diagrams/{id} and its Mermaid markup
// from api/C4Diagrams/{id}/mermaid (which the Mermaid and Print buttons wait for). The diagram is drawn where the
// markup would be rendered, as plain elements: a node per diagram node at its place (on a circle when it has none),
// an SVG line per connector with its label. Edit opens the edit-properties modal (with its custom metadata), whose Save
// puts the edited diagram to api/C4Diagrams/{id}.
gallerelApp.controller('c4diagramViewController', ['$scope', '$element', '$http', 'webApiService', 'c4DiagramHelpers', 'CustomMetaDataManager', function ($scope, $element, $http, webApiService, c4DiagramHelpers, CustomMetaDataManager) {
    $scope.apiCalls = webApiService.connection();
    $scope.customMetaDataManager = new CustomMetaDataManager('api/C4Diagrams', 0x800); // CustomMetaDataRepositoryTypes.C4Diagrams
    $scope.c4Routes = c4DiagramHelpers.routes;
    $scope.isLoading = true;

    $scope.init = function (diagramId) {
        $scope.diagramId = diagramId;
        load();
    };

    function load() {
        $scope.isLoading = true;
        webApiService.get('api/C4Diagrams/' + $scope.diagramId, null, $scope.apiCalls).then(function (result) {
            $scope.diagram = result.items[0];
            $scope.setId = $scope.diagram.C4DiagramSetId;
            return $http.get(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/mermaid', { responseType: 'text' });
        }).then(function (response) {
            $scope.mermaidSource = response.data;
            $scope.$$postDigest(draw);
        })['finally'](function () {
            $scope.isLoading = false;
        });
    }

    function draw() {
        var surface = $element.find('#mermaid-c4-view').empty();
        var nodes = $scope.diagram.Nodes || [], size = 160 + 40 * nodes.length, centre = size / 2, radius = size / 2 - 80;
        var at = {};
        nodes.forEach(function (node, i) {
            var angle = 2 * Math.PI * i / nodes.length;
            at[node.C4DiagramNodeId] = node.X != null && node.Y != null ? { x: node.X, y: node.Y } : { x: centre + radius * Math.cos(angle), y: centre + radius * Math.sin(angle) };
            $('<div class="c4-node">').attr('data-id', node.C4DiagramNodeId).text(node.DisplayName || node.EntityName || node.Alias)
                .css({ position: 'absolute', left: at[node.C4DiagramNodeId].x, top: at[node.C4DiagramNodeId].y, transform: 'translate(-50%, -50%)' }).appendTo(surface);
        });
        var svg = $(document.createElementNS('http://www.w3.org/2000/svg', 'svg')).attr({ 'class': 'c4-connectors', width: size, height: size })
            .css({ position: 'absolute', left: 0, top: 0, overflow: 'visible', 'pointer-events': 'none' }).prependTo(surface);
        ($scope.diagram.Connectors || []).forEach(function (connector) {
            var from = at[connector.SourceC4DiagramNodeId], to = at[connector.TargetC4DiagramNodeId];
            if (!from || !to) return;
            var line = document.createElementNS('http://www.w3.org/2000/svg', 'line');
            $(line).attr({ x1: from.x, y1: from.y, x2: to.x, y2: to.y, stroke: '#6c757d', 'data-from': connector.SourceC4DiagramNodeId, 'data-to': connector.TargetC4DiagramNodeId }).appendTo(svg);
            var label = document.createElementNS('http://www.w3.org/2000/svg', 'text');
            $(label).attr({ x: (from.x + to.x) / 2, y: (from.y + to.y) / 2 }).text(connector.Label || '').appendTo(svg);
        });
    }

    // The edit-properties modal edits a copy of the diagram on this scope; its Save comes back here.
    $scope.editPropertiesModalManager = {
        save: function () {
            $scope.isEditSaving = true;
            return webApiService.put('api/C4Diagrams/' + $scope.diagramId, $scope.editDiagram, $scope.apiCalls).then(function () {
                load();
            })['finally'](function () {
                $scope.isEditSaving = false;
            });
        }
    };

    $scope.openEditPropertiesModal = function () {
        $scope.editDiagram = $scope.customMetaDataManager.repositoryItem = angular.copy($scope.diagram);
        $scope.editPropertiesModalManager.modal.open();
    };
    $scope.isEditDiagramArchived = function () { return $scope.editDiagram && $scope.editDiagram.DiagramState === 3; };
}]);
