// Stylesheets (/Admin/Stylesheets): the stylesheets from api/Stylesheets in an ng-table filtered by name, deleted
// ones on request; Delete and Restore act on the stylesheet set by setSelectedStylesheet once their confirm modal
// is answered.
gallerelApp.controller('stylesheetsController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/Stylesheets', query, $scope.apiCalls).then(function (result) {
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

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.setSelectedStylesheet = function (stylesheet) { $scope.selectedStylesheet = stylesheet; };

    $scope.deleteStylesheet = function () {
        webApiService.remove('api/Stylesheets/' + $scope.selectedStylesheet.StylesheetId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.tableParams.reload();
        });
    };

    $scope.restoreStylesheet = function () {
        webApiService.put('api/Stylesheets/' + $scope.selectedStylesheet.StylesheetId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.tableParams.reload();
        });
    };
}]);
