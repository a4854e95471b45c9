// C4 Diagrams (/Admin/C4Diagrams): every diagram from api/C4Diagrams in an ng-table (repositoryManagers.list), filtered
// by text and state, with the diagrams list's calls (c4DiagramsList: a row's Edit Properties, Clone as Draft, Archive,
// Hard Delete ...) and the C4 import (c4ImportWizard), into a set chosen or created in its first step.
gallerelApp.controller('c4diagramsController', ['$scope', 'repositoryManagers', 'c4DiagramHelpers', 'c4DiagramsList', 'c4ImportWizard', function ($scope, repositoryManagers, c4DiagramHelpers, c4DiagramsList, c4ImportWizard) {
    repositoryManagers.list($scope, 'api/C4Diagrams', function () { return { diagramState: $scope.filters.diagramState || undefined }; });
    $scope.filters.diagramState = null;
    c4ImportWizard($scope);
    $scope.c4Routes = c4DiagramHelpers.routes;
    c4DiagramsList.attach($scope);
}]);
