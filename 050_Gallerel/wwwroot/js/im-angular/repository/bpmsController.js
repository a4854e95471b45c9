// BPMs (/Repository/BPMs): the BPMs from api/BPMs in an ng-table, filtered by text, tags and deleted ones.
// A row's Delete, Restore and Duplicate: repositoryManagers.rowActions.
gallerelApp.controller('bpmsController', ['$scope', 'NgTableParams', 'webApiService', 'repositoryManagers', function ($scope, NgTableParams, webApiService, repositoryManagers) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', tags: [], includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
            return webApiService.get('api/BPMs', query, $scope.apiCalls).then(function (result) {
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

    $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);

    $scope.selectDirectorTags = {
        open: function (tags) {
            $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; });
        }
    };

    repositoryManagers.rowActions($scope, 'api/BPMs');
}]);
