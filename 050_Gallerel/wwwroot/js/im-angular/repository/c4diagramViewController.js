// A C4 diagram's page (/Repository/C4DiagramView/{id}): the diagram from api/C4Diagrams/{id} and its Mermaid markup
// from api/C4Diagrams/{id}/mermaid (which the Mermaid and Print buttons wait for), which Mermaid draws in the view's
// #mermaid-c4-view. Edit opens the edit-properties modal (with its custom metadata), whose Save puts the edited diagram
// to api/C4Diagrams/{id}.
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

    // The markup put (back, after a Save) in the view, for Mermaid to draw it there once it has drawn the one before.
    var drawn = Promise.resolve();
    function draw() {
        drawn = drawn['finally'](function () {
            return mermaid.run({ nodes: $element.find('#mermaid-c4-view').removeAttr('data-processed').text($scope.mermaidSource).get() });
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

    // The Mermaid modal shows the diagram's markup with zoom, print, copy and download (MermaidModalService).
    $scope.openMermaidView = function () { $scope.openMermaidSource($scope.mermaidSource, $scope.diagram.Name); };
}]);
