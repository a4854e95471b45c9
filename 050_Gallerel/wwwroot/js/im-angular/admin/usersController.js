// Users (/Admin/Users): the users with their roles, from api/Users, in an ng-table filtered by name, deleted users
// on request.
gallerelApp.controller('usersController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/Users', query, $scope.apiCalls).then(function (result) {
                params.total(result.pagination.TotalNumberOfItemsAvailable || result.items.length);
                return result.items;
            }, function () { return []; });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });
}]);
