// Monitoring Agents (/Admin/MonitorAgents): the agents from api/MonitorAgents in an ng-table filtered by name, deleted
// ones on request; each listed agent's online state from api/MonitorAgents/IsAlive/Batch ('error' when the check fails).
// A row's Delete and Restore: repositoryManagers.rowActions. The With Selected menu's Delete and Restore: 069 has no batch
// routes for the agents, so each checked one is deleted or restored; Manage Tags' saves go to api/MonitorAgents/Tags/Batch.
gallerelApp.controller('monitorAgentsController', ['$scope', '$q', 'NgTableParams', 'webApiService', 'repositoryManagers', 'withSelectedBatch',
    function ($scope, $q, NgTableParams, webApiService, repositoryManagers, withSelectedBatch) {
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
    $scope.batch = withSelectedBatch($scope, $scope.multiCheck, { name: 'batch', key: 'MonitorAgentId', done: function () { $scope.tableParams.reload(); }, send: function (action, ids, body) {
        if (action === 'Tags') return webApiService.post('api/MonitorAgents/Tags/Batch', angular.extend({ Ids: ids }, body), $scope.apiCalls);
        return $q.all(ids.map(function (id) {
            var route = 'api/MonitorAgents/' + id;
            return (action === 'Delete' ? webApiService.remove(route, $scope.apiCalls) : webApiService.put(route + '/Restore', null, $scope.apiCalls)).then(function () { return 'Done'; }, function () { return 'Fail'; });
        })).then(function (statuses) { return { items: statuses }; });
    } });
}]);
