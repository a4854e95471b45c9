// A diagram in a set (/Repository|Admin/C4DiagramSets/{setId}/Diagrams/{id}, Admin/Repository/C4DiagramDetailPartial):
// the diagram page's calls (c4diagramViewController: the diagram and its Mermaid markup, drawn in the body's Mermaid
// mode, Edit, Print and the exports, Navigate), the scope warning of a Context, Container or Component diagram without
// its Architectural Scope, the diagram's related diagrams (c4RelatedDiagramsToolbox, api/C4Diagrams/{id}/links) and a
// Dynamic diagram's steps (c4StepsToolbox, api/C4Diagrams/{id}/Sequence), read again each time the diagram is loaded.
gallerelApp.controller('c4diagramDetailController', ['$scope', '$element', '$controller', 'c4DiagramHelpers', 'c4RelatedDiagramsToolbox', 'c4StepsToolbox', function ($scope, $element, $controller, c4DiagramHelpers, c4RelatedDiagramsToolbox, c4StepsToolbox) {
    $controller('c4diagramViewController', { $scope: $scope, $element: $element });
    $scope.viewMode = 'mermaid';
    c4RelatedDiagramsToolbox.attach($scope);
    c4StepsToolbox.attach($scope);

    $scope.$watch('diagram', function (diagram) {
        if (!diagram) return;
        $scope.loadRelatedDiagrams();
        if ($scope.isDynamicDiagram(diagram)) $scope.loadSteps();
    });

    // C4ModelRules.RequiresScope: a Context, Container or Component diagram needs a System as its scope to be Active.
    $scope.showViewScopeWarning = function () { return !!$scope.diagram && [1, 2, 3].indexOf($scope.diagram.DiagramType) >= 0 && !$scope.diagram.ScopeEntityId; };
    $scope.getViewScopeCalloutAlertClass = function () { return $scope.diagram.DiagramState === 1 ? 'alert-danger' : 'alert-warning'; };
    $scope.getViewScopeCalloutTitle = function () { return 'No Architectural Scope'; };
    $scope.getViewScopeCalloutText = function () { return 'A ' + c4DiagramHelpers.levelName($scope.diagram.DiagramType) + ' diagram needs a System as its Architectural Scope before it can be Active.'; };
}]);
