// ResourceMetricsManager: a resource's metrics (Modals/ResourceMetricsModal, JSManager "metricsManager"): those its
// monitoring agent offers for it in a monitor view (api/Resources/{id}/Metrics?monitorViewId=). The monitor view's live
// tab lists them in the modal (open); the landscape status modal loads a row's for its menu (loadMetrics: MetricsStatus
// 0 loading, 1 loaded, 2 failed) and runs the one chosen through the Web API (executeAction:
// api/Resources/{id}/ExecuteAction, in the monitor view they were loaded in), its answer shown in the modal through
// the agent's template.
gallerelApp.factory('ResourceMetricsManager', ['$http', '$sce', 'webApiService', 'agentTemplateRenderer', function ($http, $sce, webApiService, agentTemplateRenderer) {
    return function (monitorViewId) {
        var manager = {
            apiCalls: webApiService.connection(),
            states: {},
            open: function (resource) {
                manager.resource = resource;
                manager.metrics = [];
                manager.html = null;
                $('.modal[data-manager="metricsManager"]').modal('show');
                return webApiService.get('api/Resources/' + resource.ResourceId + '/Metrics', { monitorViewId: monitorViewId }, manager.apiCalls).then(function (result) { manager.metrics = result.items; });
            },
            loadMetrics: function (resource, mvId) {
                var state = manager.states[resource.ResourceId] = { MetricsStatus: 0, Metrics: [], mvId: mvId };
                return webApiService.get('api/Resources/' + resource.ResourceId + '/Metrics', { monitorViewId: mvId }).then(function (result) {
                    state.Metrics = result.items;
                    state.MetricsStatus = 1;
                }, function () { state.MetricsStatus = 2; });
            },
            executeAction: function (resource, action) {
                var names = { resourceName: resource.Name, categoryName: resource.Category ? resource.Category.Name : '', applicationName: resource.Application ? resource.Application.Name : '' };
                manager.resource = resource;
                manager.metrics = [];
                manager.html = null;
                manager.message = null;
                manager.loading = true;
                $('.modal[data-manager="metricsManager"]').modal('show');
                var body = { Name: action.Name, Method: action.Method || 'GET', Query: $.param(names) };
                return $http.post(webClientBaseUrl + 'api/Resources/' + resource.ResourceId + '/ExecuteAction?monitorViewId=' + manager.states[resource.ResourceId].mvId, body).then(function (response) {
                    manager.html = $sce.trustAsHtml(agentTemplateRenderer.render(response.data.Collection));
                }, function (response) {
                    var error = response.data && response.data.Collection && response.data.Collection.Error;
                    manager.message = error && error.Message ? error.Message : 'The metric failed (' + response.status + ')';
                }).finally(function () { manager.loading = false; });
            }
        };
        return manager;
    };
}]);
