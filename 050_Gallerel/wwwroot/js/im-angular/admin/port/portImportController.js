// The Port page's Import tab (Admin/Port/Tabs/PortImportTab): the uploaded export files (import modules) from api/Port
// in an ng-table, filtered by name, with imported and deleted ones on request; a row's Import opens Import/Index for
// it, Download gets its file through localapi/Export/Download, and Delete and Restore act on the row set by
// setSelectedPort once their confirm modal is answered.
gallerelApp.controller('portImportController', ['$scope', '$http', '$window', 'NgTableParams', 'webApiService', function ($scope, $http, $window, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false, includeProcessed: false };
    $scope.tableData = [];
    $scope.numberOfPorts = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25, sorting: { Created: 'desc' } }, {
        getData: function (params) {
            var sorting = params.orderBy()[0];
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted, includeProcessed: $scope.filters.includeProcessed };
            if (sorting) query.orderBy = sorting.substring(1) + (sorting.charAt(0) === '-' ? ' desc' : '');
            return webApiService.get('api/Port', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfPorts = total;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);
    $scope.$on('portUploaded', function () { $scope.tableParams.reload(); });

    $scope.setSelectedPort = function (port) { $scope.selectedPort = port; };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deletePort = function () { act(webApiService.remove('api/Port/' + $scope.selectedPort.PortId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restorePort = function () { act(webApiService.put('api/Port/' + $scope.selectedPort.PortId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };

    // This route answers in camel case, with the link of the file it made.
    $scope.downloadPort = function (port) {
        $http.get(webClientBaseUrl + 'localapi/Export/Download', { params: { id: port.PortId } }).then(function (response) {
            $window.location.href = response.data.collection.items[0].href;
        });
    };
}]);
