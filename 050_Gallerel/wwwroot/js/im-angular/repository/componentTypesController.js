// Component Types (/Repository/ComponentTypes): the C4 component types from api/C4ComponentTypes in an ng-table,
// filtered by text and deleted ones, ordered by category and sort order; each row links to its type's page.
gallerelApp.controller('componentTypesController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page() - 1, search: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/C4ComponentTypes', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.tableData = result.items;
                $scope.numberOfItems = $scope.pagination.length = total;
                return result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters', function (value, old) {
        if (value === old) return;
        $scope.hasActiveFilter = !!value.filter;
        $scope.tableParams.reload();
    }, true);

    $scope.getTypeCategoryName = function (type) { return type.Category || 'Uncategorized'; };
}]);
