// Log Agents (/Admin/LogAgents): the log agents from api/LogAgents in an ng-table filtered by name and by the value
// an agent logs with, deleted ones on request. A row's Delete and Restore go through their confirm modals
// (repositoryManagers.rowActions); a deleted
// one's Hard Delete opens the hard-delete modal (LogAgentHardDeleteModal) on it, and the list reloads after it.
gallerelApp.controller('logAgentsController', ['$scope', 'NgTableParams', 'webApiService', 'repositoryManagers', 'selectDirectors', function ($scope, NgTableParams, webApiService, repositoryManagers, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters));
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

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted', 'filters.logAgentValueId'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });
}]);
