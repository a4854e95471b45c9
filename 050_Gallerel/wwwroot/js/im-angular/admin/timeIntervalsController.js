// Time Intervals (/Admin/TimeIntervals): the time intervals from api/TimeIntervals in an ng-table filtered by text,
// deleted ones on request, each unit named from the page's `timeUnits`; Delete and Restore act on the interval set
// by setSelectedTimeInterval once their confirm modal is answered.
gallerelApp.controller('timeIntervalsController', ['$scope', '$window', 'NgTableParams', 'webApiService', function ($scope, $window, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/TimeIntervals', query, $scope.apiCalls).then(function (result) {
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

    $scope.getTimeUnit = function (unit) {
        var found = ($window.timeUnits || []).filter(function (u) { return u.Value === unit; })[0];
        return found ? found.Text : unit;
    };

    $scope.setSelectedTimeInterval = function (timeInterval) { $scope.selectedTimeInterval = timeInterval; };

    $scope.deleteTimeInterval = function () {
        webApiService.remove('api/TimeIntervals/' + $scope.selectedTimeInterval.TimeIntervalId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.tableParams.reload();
        });
    };

    $scope.restoreTimeInterval = function () {
        webApiService.put('api/TimeIntervals/' + $scope.selectedTimeInterval.TimeIntervalId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.tableParams.reload();
        });
    };
}]);
