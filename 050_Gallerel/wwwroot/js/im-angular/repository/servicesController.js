// Services (/Repository/Services): the services from api/Services in an ng-table, filtered by text, tags, deleted
// ones and the system, direction and component type chosen (selectDirectors); each row links to the service's item page.
// A row's Delete and Restore: repositoryManagers.rowActions.
gallerelApp.controller('servicesController', ['$scope', 'NgTableParams', 'webApiService', 'repositoryManagers', 'selectDirectors', function ($scope, NgTableParams, webApiService, repositoryManagers, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', tags: [], includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters));
            if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
            return webApiService.get('api/Services', query, $scope.apiCalls).then(function (result) {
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

    $scope.selectDirectorTags = {
        open: function (tags) {
            $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; });
        }
    };

    repositoryManagers.rowActions($scope, 'api/Services');
}]);
