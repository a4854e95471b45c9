// Monitor View (/Monitor/MonitorView/{id}): its resources with their state (live tab), from
// localapi/MonitorViews/{id}/Resources, and its monitoring agents, which can be asked to sync now; selected
// resources can be excluded from the view, a resource's remote actions run (nAgent.js) and its metrics listed
// (ResourceMetricsManager.js). Its History, Resource History and Repository Model tabs load when opened.
gallerelApp.controller('monitorViewController', ['$scope', '$q', '$http', '$compile', '$element', 'webApiService', 'RemoteActionManager', 'ResourceMetricsManager', 'distributedNotifications', function ($scope, $q, $http, $compile, $element, webApiService, RemoteActionManager, ResourceMetricsManager, distributedNotifications) {
    $scope.apiCalls = webApiService.connection();
    $scope.apiCallsNotifications = webApiService.connection();
    $scope.resources = [];
    $scope.selectedResources = [];
    $scope.monitorAgentsInMonitorView = [];
    $scope.unfilteredNumberOfResources = 0;
    $scope.filters = { filter: '' };

    $scope.init = function (monitorViewId) {
        $scope.monitorViewId = monitorViewId;
        // A resource's remote actions, where the page holds their modal (the user may run them in this view).
        if ($('.modal[data-manager="remoteActionManager"]').length) $scope.remoteActionManager = RemoteActionManager(monitorViewId);
        // Its metrics, where the page holds their modal (the user may see them in this view).
        if ($('.modal[data-manager="metricsManager"]').length) $scope.metricsManager = ResourceMetricsManager(monitorViewId);
        return $scope.loadResources();
    };

    // The Distributed Notifications tab (shown to an administrator when the view has alarm plugins).
    $scope.showDistributedNotificationsTable = function () {
        $scope.distributedNotifications = distributedNotifications({ MonitorViewIds: [$scope.monitorViewId] });
    };

    // The Monitor View History tab: the view's state changes of the last 24 hours, newest first
    // (api/MonitorViews/{id}/StatusHistory: one history, or none when the view did not change).
    $scope.showMonitorViewHistoryTable = function () {
        var history = $scope.monitorViewHistory = { apiCalls: webApiService.connection() };
        return webApiService.get('api/MonitorViews/' + $scope.monitorViewId + '/StatusHistory', null, history.apiCalls).then(function (result) {
            history.items = result.items.length ? result.items[0].List.slice().reverse() : [];
        });
    };

    // The Resource History tab: the state changes of the view's resources in the last 90 days, newest first
    // (api/MonitorEvents/StatusHistory: one list a resource).
    $scope.showResourceHistoryTable = function () {
        var history = $scope.resourceHistory = { apiCalls: webApiService.connection() };
        return webApiService.get('api/MonitorEvents/StatusHistory', { monitorViewId: $scope.monitorViewId }, history.apiCalls).then(function (result) {
            history.items = [].concat.apply([], result.items.map(function (span) {
                return span.List.map(function (monitorEvent) { monitorEvent.Resource = span.Resource; return monitorEvent; });
            })).sort(function (a, b) { return moment(b.LogDateTime) - moment(a.LogDateTime); });
        });
    };

    // The Repository Model tab: the view's integration picked (the first at first) as Repository/FullIntegrationInformation
    // renders it, compiled in this scope.
    $scope.showRepositoryModel = function (integrationId) {
        var model = $scope.repositoryModel = { integrationId: integrationId };
        return $http.get(webClientBaseUrl + 'Repository/FullIntegrationInformation', { params: { integrationId: integrationId } }).then(function (response) {
            var host = angular.element($element[0].querySelector('.repository-model-host')).html(response.data);
            $compile(host.contents())($scope);
        }, function (response) {
            model.message = 'The integration could not be read (' + response.status + ')';
        });
    };

    $scope.loadResources = function () {
        return webApiService.get('localapi/MonitorViews/' + $scope.monitorViewId + '/Resources', { numberOfItems: 1000, page: 1, filter: $scope.filters.filter }, $scope.apiCalls).then(function (result) {
            $scope.resources = result.items;
            if (!$scope.filters.filter) $scope.unfilteredNumberOfResources = result.items.length;
        });
    };

    $scope.loadMonitorAgentInMonitorView = function () {
        return webApiService.get('localapi/MonitorViews/' + $scope.monitorViewId + '/MonitorAgents', { numberOfItems: 1000, page: 1 }, $scope.apiCalls).then(function (result) {
            $scope.monitorAgentsInMonitorView = result.items;
        });
    };

    // Sync now (api/MonitorAgents/{id}/Sync): one monitoring agent (the Sync menu's, by its id), or each of the view's
    // (Sync All), then the resources again.
    $scope.syncMonitorAgents = $scope.syncMonitorAgent = function (monitorAgentId) {
        var agents = monitorAgentId ? $q.when([{ MonitorAgentId: monitorAgentId }]) : $scope.loadMonitorAgentInMonitorView().then(function () { return $scope.monitorAgentsInMonitorView; });
        return agents.then(function (list) {
            return $q.all(list.map(function (agent) { return webApiService.post('api/MonitorAgents/' + agent.MonitorAgentId + '/Sync', null, $scope.apiCalls); }));
        }).then($scope.loadResources);
    };

    $scope.toggleSelected = function (resource) {
        var i = $scope.selectedResources.indexOf(resource);
        if (i < 0) $scope.selectedResources.push(resource); else $scope.selectedResources.splice(i, 1);
    };

    // Exclude the selected resources from the view (api/MonitorViews/{id}/ExcludeResource, one a call).
    $scope.excludeResourceFromMonitorView = function () {
        return $q.all($scope.selectedResources.map(function (resource) {
            return webApiService.post('api/MonitorViews/' + $scope.monitorViewId + '/ExcludeResource', { ResourceId: resource.ResourceId }, $scope.apiCalls);
        })).then(function () {
            $scope.selectedResources = [];
            $('#ConfirmModalExcludeFromMonitorView').modal('hide');
            return $scope.loadResources();
        });
    };
}]);

// Distributed notifications (Monitor/Tabs/MonitorViewDistributedNotificationsTab, on a monitor view's and an alarm
// plugin's page): those sent in the last 24 hours for the data source's monitor views or alarm plugins
// (api/DistributedNotifications/Search), newest first, 25 a page.
gallerelApp.factory('distributedNotifications', ['webApiService', function (webApiService) {
    return function (dataSource) {
        var list = { items: [], apiCalls: webApiService.connection() };
        list.load = function (page) {
            list.page = page || 1;
            var searchJson = { From: moment().subtract(1, 'days').format(), DataSource: dataSource, NumberOfItems: 25, Page: list.page };
            return webApiService.get('api/DistributedNotifications/Search', { searchJson: JSON.stringify(searchJson) }, list.apiCalls).then(function (result) {
                list.items = result.items;
                list.total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
            });
        };
        list.load();
        return list;
    };
}]);
