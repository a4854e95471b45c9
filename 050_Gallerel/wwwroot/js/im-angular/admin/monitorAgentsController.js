// Monitoring Agents (/Admin/MonitorAgents): the agents from api/MonitorAgents in an ng-table filtered by name, deleted
// ones on request; each listed agent's online state from api/MonitorAgents/IsAlive/Batch ('error' when the check fails).
// A row's Delete and Restore: repositoryManagers.rowActions.
gallerelApp.controller('monitorAgentsController', ['$scope', 'NgTableParams', 'webApiService', 'repositoryManagers', function ($scope, NgTableParams, webApiService, repositoryManagers) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };
    $scope.isAliveByMonitorAgentId = {};

    function checkAlive(agents) {
        var ids = agents.map(function (agent) { return agent.MonitorAgentId; });
        if (!ids.length) return;
        webApiService.get('api/MonitorAgents/IsAlive/Batch', { ids: ids.join(',') }).then(function (result) {
            result.items.forEach(function (status) { $scope.isAliveByMonitorAgentId[status.MonitorAgentId] = status.IsAlive; });
        }, function () {
            ids.forEach(function (id) { $scope.isAliveByMonitorAgentId[id] = 'error'; });
        });
    }

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/MonitorAgents', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                checkAlive(result.items);
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    repositoryManagers.rowActions($scope, 'api/MonitorAgents');
}]);
