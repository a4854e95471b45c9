// ResourceMetricsManager: a resource's metrics (Modals/ResourceMetricsModal, JSManager "metricsManager"): those its
// monitoring agent offers for it in a monitor view (api/Resources/{id}/Metrics?monitorViewId=). The monitor view's live
// tab lists them in the modal (open); the landscape status modal loads a row's for its menu (loadMetrics: MetricsStatus
// 0 loading, 1 loaded, 2 failed) and runs the one chosen through the Web API (executeAction:
// api/Resources/{id}/ExecuteAction, in the monitor view they were loaded in), its answer shown in the modal as
// RemoteActionManager, whose run it is, shows an action's.
gallerelApp.factory('ResourceMetricsManager', ['webApiService', 'RemoteActionManager', function (webApiService, RemoteActionManager) {
    return function (monitorViewId) {
        var manager = RemoteActionManager(monitorViewId, 'metricsManager'), run = manager.executeAction;
        return angular.extend(manager, {
            apiCalls: webApiService.connection(),
            states: {},
            open: function (resource) {
                manager.resource = resource;
                manager.metrics = [];
                manager.html = null;
                manager.showModal();
                return webApiService.get('api/Resources/' + resource.ResourceId + '/Metrics', { monitorViewId: monitorViewId }, manager.apiCalls).then(function (result) { manager.metrics = result.items; });
            },
            loadMetrics: function (resource, mvId) {
                var state = manager.states[resource.ResourceId] = { MetricsStatus: 0, Metrics: [], mvId: mvId };
                return webApiService.get('api/Resources/' + resource.ResourceId + '/Metrics', { monitorViewId: mvId }).then(function (result) {
                    state.Metrics = result.items;
                    state.MetricsStatus = 1;
                }, function () { state.MetricsStatus = 2; });
            },
            executeAction: function (resource, action, data) {
                manager.metrics = [];
                return run(resource, action, data, (manager.states[resource.ResourceId] || {}).mvId);
            }
        });
    };
}]);
