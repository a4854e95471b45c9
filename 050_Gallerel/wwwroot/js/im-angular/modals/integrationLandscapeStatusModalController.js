// The status modal of a landscape's or BPM diagram's item (Modals/Repository/LandscapeStatusModal, "Resources for the '{name}' {what}"):
// its manager hands itself to init(modalId, manager, isAdministrator) and gets the modal back, whose open(name, what,
// resources) lists the resources in an ng-table that the headers sort and its filters narrow (the text, and each other
// one by the resource's item of that kind: filters.monitorAgent by MonitorAgent.MonitorAgentId); a row's Action menu
// loads the resource's remote actions (RemoteActionManager: api/Resources/{id}/Actions) and runs one, its answer in the
// Remote Action modal, and its metrics, both in the first monitor view it is in (api/Resources/{id}/MonitorViewsWithPermissions,
// ResourceMetricsManager: api/Resources/{id}/Metrics), a metric's answer in the Metrics modal; the menu offers them
// (CONTROL CENTER, METRICS) where that answer's PermissionActions and PermissionMetrics permit, the resource's monitor
// views (MONITOR VIEWS) and its history and articles in the first view (RESOURCE) where PermissionHistoricalEvents and
// PermissionArticles do; where 069 refuses that answer (401, 403) the menu says "Permission denied", where it fails
// otherwise that an error occurred. The integration
// landscape's item status opens it (integrationLandscapeTabController), and the BPM diagram from a service's status
// badge (bpmDiagramController).
gallerelApp.controller('integrationLandscapeStatusModalController', ['$scope', '$q', '$filter', 'NgTableParams', 'webApiService', 'RemoteActionManager', 'ResourceMetricsManager', function ($scope, $q, $filter, NgTableParams, webApiService, RemoteActionManager, ResourceMetricsManager) {
    var held = [];
    $scope.modal = new ModalHandle();
    $scope.filters = { filter: '' };
    $scope.rs = {};
    $scope.remoteActionManager = RemoteActionManager();
    // A row's action runs in the monitor view its metrics were loaded in (069's ExecuteAction takes one).
    var runAction = $scope.remoteActionManager.executeAction;
    $scope.remoteActionManager.executeAction = function (resource, action, data) { return runAction(resource, action, data, ($scope.rs[resource.ResourceId] || {}).mvId); };
    $scope.metricsManager = ResourceMetricsManager();
    $scope.tableParams = new NgTableParams({ count: 25 }, { dataset: [] });

    $scope.init = function (modalId, manager, isAdministrator) {
        $scope.modal.setId(modalId);
        $scope.isAdministrator = isAdministrator;
        return {
            open: function (name, what, resources) {
                $scope.name = name;
                $scope.what = what;
                $scope.numberOfResources = (resources || []).length;
                held = resources || [];
                show();
                $scope.modal.open();
            },
            close: function () { $scope.modal.close(); }
        };
    };

    function show() {
        $scope.tableParams.settings({ dataset: $filter('filter')(held, $scope.filters.filter).filter(function (resource) {
            return Object.keys($scope.filters).every(function (key) {
                var kind = key.charAt(0).toUpperCase() + key.slice(1), value = $scope.filters[key];
                return key === 'filter' || value == null || (resource[kind] || {})[kind + 'Id'] === value;
            });
        }) });
    }
    $scope.$watch('filters', function (value, old) { if (value !== old) show(); }, true);

    $scope.sortBy = function (field) { $scope.tableParams.sorting(field, $scope.tableParams.isSortBy(field, 'asc') ? 'desc' : 'asc'); };
    $scope.sortByClass = function (field) { return { 'sort-asc': $scope.tableParams.isSortBy(field, 'asc'), 'sort-desc': $scope.tableParams.isSortBy(field, 'desc') }; };

    $scope.loadActions = function (resource) {
        var manager = $scope.remoteActionManager, id = resource.ResourceId, views, conn = webApiService.connection();
        $scope.rs[id] = { loading: 1 };
        var metrics = webApiService.get('api/Resources/' + id + '/MonitorViewsWithPermissions', null, conn).then(function (result) {
            var answer = result.items[0];
            views = { loading: 2, mvs: answer.MonitorViews, permissionMetrics: answer.PermissionMetrics, permissionActions: answer.PermissionActions,
                permissionHistoricalEvents: answer.PermissionHistoricalEvents, permissionArticles: answer.PermissionArticles };
            return $scope.metricsManager.loadMetrics(resource, (answer.MonitorViews[0] || {}).MonitorViewId);
        }, function () { views = { loading: conn.status === 401 || conn.status === 403 ? 3 : 4 }; });
        return $q.all([manager.loadActions(resource), metrics]).then(function () {
            $scope.rs[id] = angular.extend(views, manager.actions[id], $scope.metricsManager.states[id]);
        });
    };
}]);
