// A component type's page (/Repository/ComponentTypeDetail/{id}): the type from api/C4ComponentTypes/{id} and the
// diagram elements that use it from api/C4ComponentTypes/{id}/Usage, each linked to its diagram and set.
gallerelApp.controller('componentTypeDetailController', ['$scope', 'webApiService', 'c4DiagramHelpers', function ($scope, webApiService, c4DiagramHelpers) {
    $scope.apiCalls = webApiService.connection();
    $scope.usage = [];

    $scope.init = function (id) {
        webApiService.get('api/C4ComponentTypes/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.componentType = result.items[0];
            $scope.componentTypeAvailable = !!$scope.componentType;
            $scope.categoryName = $scope.componentType.Category || 'Uncategorized';
            return webApiService.get('api/C4ComponentTypes/' + id + '/Usage', null, $scope.apiCalls);
        }).then(function (result) {
            $scope.usage = $scope.usageRows = result.items;
            $scope.usageLoaded = true;
        });
    };

    $scope.diagramUrl = function (row) { return c4DiagramHelpers.routes.diagramDetail(row.C4DiagramSetId, row.C4DiagramId); };
    $scope.diagramSetUrl = function (row) { return c4DiagramHelpers.routes.diagramSet(row.C4DiagramSetId); };
    $scope.isOverridden = function (row) { return row.Source === 'Overridden'; };
    $scope.getDiagramStateName = c4DiagramHelpers.stateName;
    $scope.getDiagramStateBadgeClass = c4DiagramHelpers.stateBadgeClass;
}]);
