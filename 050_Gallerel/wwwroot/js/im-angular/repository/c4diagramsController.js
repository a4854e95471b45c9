// C4 Diagrams (/Admin/C4Diagrams): every diagram from api/C4Diagrams in an ng-table, filtered by text and state, with
// the diagrams list's calls (c4DiagramsList: a row's Edit Properties, Clone as Draft, Archive, Hard Delete ...) and the
// C4 import (c4ImportWizard), into a set chosen or created in its first step.
gallerelApp.controller('c4diagramsController', ['$scope', 'NgTableParams', 'webApiService', 'c4DiagramHelpers', 'c4DiagramsList', 'c4ImportWizard', function ($scope, NgTableParams, webApiService, c4DiagramHelpers, c4DiagramsList, c4ImportWizard) {
    $scope.apiCalls = webApiService.connection();
    c4ImportWizard($scope);
    $scope.c4Routes = c4DiagramHelpers.routes;
    $scope.filters = { filter: '', diagramState: null };
    $scope.tableData = [];
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            if ($scope.filters.diagramState) query.diagramState = $scope.filters.diagramState;
            return webApiService.get('api/C4Diagrams', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.tableData = result.items;
                $scope.numberOfItems = total;
                return result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });
    $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);

    c4DiagramsList.attach($scope);
}]);
