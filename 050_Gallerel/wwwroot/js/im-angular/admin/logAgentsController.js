// Log Agents (/Admin/LogAgents): the log agents from api/LogAgents in an ng-table filtered by name, deleted ones on
// request. A row's Delete and Restore go through their confirm modals (repositoryManagers.rowActions); a deleted
// one's Hard Delete opens the hard-delete modal (LogAgentHardDeleteModal) on it, and the list reloads after it.
gallerelApp.controller('logAgentsController', ['$scope', 'NgTableParams', 'webApiService', 'repositoryManagers', function ($scope, NgTableParams, webApiService, repositoryManagers) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/LogAgents', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                return result.items;
            }, function () { return []; });
        }
    });

    repositoryManagers.rowActions($scope, 'api/LogAgents');
    $scope.hardDeleteModalManager = new ModalManager();
    $scope.openHardDelete = function (logAgent) {
        $scope.hardDeleteModalManager.open(logAgent, function () { $scope.tableParams.reload(); });
    };

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });
}]);
