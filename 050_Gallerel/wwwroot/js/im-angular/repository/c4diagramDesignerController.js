// The C4 diagram designer (/Repository/C4DiagramDesign?setId=S&id=N, Views/Admin/C4DiagramDesigner): the diagram from
// api/C4Diagrams/{id}, drawn by Mermaid from api/C4Diagrams/{id}/mermaid as on the diagram's page, with its elements
// (nodes: POST api/C4Diagrams/{id}/nodes, PATCH and DELETE .../nodes/{nodeId}) and relations (connectors: POST
// api/C4Diagrams/{id}/connectors, PUT and DELETE .../connectors/{connectorId}) added, edited and deleted; after each
// change the diagram is read and drawn again. The Web API refuses what the diagram's type does not allow, with why.
gallerelApp.controller('c4diagramDesignerController', ['$scope', '$element', '$http', 'webApiService', 'c4DiagramHelpers', function ($scope, $element, $http, webApiService, c4DiagramHelpers) {
    $scope.apiCalls = webApiService.connection();
    $scope.c4Routes = c4DiagramHelpers.routes;
    // The element kinds C4ModelRules places on a diagram (C4ElementKind).
    $scope.elementKinds = [[1, 'Person'], [2, 'PersonExt'], [3, 'System'], [4, 'SystemExt'], [5, 'SystemDb'], [6, 'SystemDbExt'], [7, 'SystemQueue'], [8, 'SystemQueueExt'],
        [10, 'Container'], [11, 'ContainerDb'], [12, 'ContainerQueue'], [13, 'ContainerExt'], [14, 'ContainerDbExt'], [15, 'ContainerQueueExt'],
        [20, 'Component'], [21, 'ComponentDb'], [22, 'ComponentQueue'], [23, 'ComponentExt'], [24, 'ComponentDbExt'], [25, 'ComponentQueueExt'],
        [30, 'ContainerInstance'], [32, 'ContainerInstanceExt'], [31, 'InfrastructureNode']].map(function (k) { return { value: k[0], name: k[1] }; });

    $scope.init = function (setId, diagramId) {
        $scope.setId = setId;
        $scope.diagramId = diagramId;
        load();
    };

    function load() {
        return webApiService.get('api/C4Diagrams/' + $scope.diagramId, null, $scope.apiCalls).then(function (result) {
            $scope.diagram = result.items[0];
            return $http.get(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/mermaid', { responseType: 'text' });
        }).then(function (response) {
            $scope.mermaidSource = response.data;
            $scope.$$postDigest(function () { c4DiagramHelpers.draw($element.find('#mermaid-c4-designer'), $scope.mermaidSource, $scope.apiCalls); });
        });
    }

    $scope.kindName = function (kind) {
        var found = $scope.elementKinds.filter(function (k) { return k.value === kind; })[0];
        return found ? found.name : kind;
    };
    $scope.nodeById = function (nodeId) {
        return (($scope.diagram && $scope.diagram.Nodes) || []).filter(function (n) { return n.C4DiagramNodeId === nodeId; })[0];
    };
    $scope.nodeName = function (node) { return node ? node.DisplayName || node.EntityName || node.Alias : ''; };

    // One form at a time: a copy of the element or relation (a new one when none is given).
    $scope.editNode = function (node) {
        $scope.connectorEdit = null;
        $scope.nodeEdit = node ? angular.copy(node) : { C4ElementKind: 3 };
    };
    $scope.editConnector = function (connector) {
        $scope.nodeEdit = null;
        $scope.connectorEdit = connector ? angular.copy(connector) : { Direction: 1 };
    };
    $scope.cancelEdit = function () { $scope.nodeEdit = $scope.connectorEdit = null; };

    function changed(call) {
        return call.then(function () {
            $scope.cancelEdit();
            return load();
        });
    }
    var base = function () { return 'api/C4Diagrams/' + $scope.diagramId; };

    $scope.saveNode = function (form) {
        if (form.$invalid) return;
        var node = $scope.nodeEdit;
        changed(node.C4DiagramNodeId
            ? webApiService.patch(base() + '/nodes/' + node.C4DiagramNodeId, node, $scope.apiCalls)
            : webApiService.post(base() + '/nodes', node, $scope.apiCalls));
    };
    $scope.deleteNode = function (node) { changed(webApiService.remove(base() + '/nodes/' + node.C4DiagramNodeId, $scope.apiCalls)); };

    $scope.saveConnector = function (form) {
        if (form.$invalid) return;
        var connector = $scope.connectorEdit;
        changed(connector.C4DiagramConnectorId
            ? webApiService.put(base() + '/connectors/' + connector.C4DiagramConnectorId, connector, $scope.apiCalls)
            : webApiService.post(base() + '/connectors', connector, $scope.apiCalls));
    };
    $scope.deleteConnector = function (connector) { changed(webApiService.remove(base() + '/connectors/' + connector.C4DiagramConnectorId, $scope.apiCalls)); };
}]);
