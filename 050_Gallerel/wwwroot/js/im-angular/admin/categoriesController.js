// Categories (/Admin/Categories): the categories from api/Categories in an ng-table filtered by name and Monitoring
// Agent (selectDirectors), deleted ones on request; Delete and Restore act on the category set by
// setSelectedCategory once their confirm modal is answered.
gallerelApp.controller('categoriesController', ['$scope', 'NgTableParams', 'webApiService', 'selectDirectors', function ($scope, NgTableParams, webApiService, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters));
            return webApiService.get('api/Categories', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted', 'filters.monitorAgent'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.setSelectedCategory = function (category) { $scope.selectedCategory = category; };

    $scope.deleteCategory = function () {
        webApiService.remove('api/Categories/' + $scope.selectedCategory.CategoryId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.tableParams.reload();
        });
    };

    $scope.restoreCategory = function () {
        webApiService.put('api/Categories/' + $scope.selectedCategory.CategoryId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.tableParams.reload();
        });
    };
}]);
