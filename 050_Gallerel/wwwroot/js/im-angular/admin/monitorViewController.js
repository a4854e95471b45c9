// Monitor View in Administration (/Admin/MonitorView/{id}, the "Edit/Add Monitor View" pages,
// Admin/MonitorViews/MonitorViewPartial): one monitor view's name, description and web site, with its roles,
// integrations and alarm plugins, loaded from api/MonitorViews/{id}, or a new one from the page's blank model
// (monitorViewModel: the default roles, the application's or monitor agent's name). The roles are picked in the role
// modal through `rolesManager`, the integrations and alarm plugins in theirs through `integrationsManager` and
// `alarmPluginsManager` (the cards' Edit), its customized columns in the display field modal through `customizedColumns`
// (the Customize columns tab's panel). Save (once the Name and a role are given) puts it to api/MonitorViews/{id}, or
// posts a new one to api/MonitorViews; Delete and Restore once their confirm modal is answered. Its Resources tab:
// monitorViewResources (below).
gallerelApp.controller('adminMonitorViewController', ['$scope', '$window', 'webApiService', 'NgTableParams', function ($scope, $window, webApiService, NgTableParams) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id) {
        if (id == null) {
            $scope.monitorView = angular.copy($window.monitorViewModel || {});
            $scope.addMonitorView = true;
            return;
        }
        webApiService.get('api/MonitorViews/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.monitorView = result.items[0];
            $scope.monitorView.Roles = $scope.monitorView.Roles || [];
            $scope.monitorViewAvailable = true;
            $scope.resourcesInMonitorViewManager.items.display = $scope.monitorView.Resources || [];
            $scope.resourceTableParams.reload();
        });
    };
    monitorViewResources($scope, webApiService, NgTableParams);

    // The role modal registers itself here, opens on the monitor view's roles and hands back the ones confirmed.
    $scope.rolesManager = new ListManager($scope, 'monitorView.Roles');
    $scope.integrationsManager = new ListManager($scope, 'monitorView.Integrations');
    $scope.alarmPluginsManager = new ListManager($scope, 'monitorView.Alarms');
    // The customized columns are resource columns (DisplayFieldViewType HealthMonitoring). The panel's Edit opens the
    // display field modal on a copy of the view's columns; its Confirm, or a column's Remove, puts the columns chosen, in
    // their order, in monitorView.CustomizedColumns, which Save sends.
    $scope.customizedColumns = new ModalManager();
    $scope.customizedColumns.items = { selected: [] };
    $scope.customizedColumns.viewType = 128;
    $scope.customizedColumns.open = function () {
        this.items.selected = ($scope.monitorView.CustomizedColumns || []).slice();
        return this.modal.open();
    };
    $scope.customizedColumns.removeItemFromSelected = function (displayField) {
        this.items.selected = $scope.monitorView.CustomizedColumns.filter(function (field) { return field !== displayField; });
    };
    $scope.customizedColumns.save = function () {
        $scope.monitorView.CustomizedColumns = this.items.selected.map(function (field, i) { field.Order = i; return field; });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.monitorView || !$scope.monitorView.Name || !$scope.monitorView.Roles.length) return;
        var saved = $scope.addMonitorView ? webApiService.post('api/MonitorViews', $scope.monitorView, $scope.apiCalls)
            : webApiService.put('api/MonitorViews/' + $scope.monitorView.MonitorViewId, $scope.monitorView, $scope.apiCalls);
        saved.then(function (result) {
            $scope.monitorView = result.items[0] || $scope.monitorView;
            $scope.addMonitorView = false;
            $scope.monitorViewAvailable = true;
            $scope.pristine = true;
        });
    };

    $scope.deleteMonitorView = function () {
        webApiService.remove('api/MonitorViews/' + $scope.monitorView.MonitorViewId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.monitorView.IsDeleted = true;
        });
    };

    $scope.restoreMonitorView = function () {
        webApiService.put('api/MonitorViews/' + $scope.monitorView.MonitorViewId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.monitorView.IsDeleted = false;
        });
    };
}]);

// A monitor view's Resources tab (MonitorViewPartial): the resources the view holds now, from
// api/MonitorViews/{id}/Resources in an ng-table filtered by name (their unfiltered count in the tab's title,
// liveResourcesCount), each with its Exclude (POST api/MonitorViews/{id}/ExcludeResource, which also drops it from the
// view's included resources); the included ones (monitorView.Resources) on the card of resourcesInMonitorViewManager.
function monitorViewResources($scope, webApiService, NgTableParams) {
    $scope.filters = { filter: '' };
    $scope.apiCallResources = webApiService.connection();
    $scope.numberOfItems = 0;
    $scope.resourcePagination = [];
    // The card's Edit opens the resources modal on the included ones; those confirmed are the view's, saved with it.
    $scope.resourcesInMonitorViewAction = 'Resources included in';
    $scope.resourcesInMonitorViewManager = new ListManager($scope, 'monitorView.Resources');
    $scope.resourcesInMonitorViewManager.items = { display: [] };
    $scope.resourcesInMonitorViewManager.confirm = function (items) { $scope.monitorView.Resources = this.items.display = items; };

    $scope.resourceTableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            if (!$scope.monitorView || !$scope.monitorView.MonitorViewId) return [];
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            return webApiService.get('api/MonitorViews/' + $scope.monitorView.MonitorViewId + '/Resources', query, $scope.apiCallResources).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = total;
                if (!$scope.filters.filter) $scope.liveResourcesCount = total;
                return $scope.resourcePagination = result.items;
            });
        }
    });
    $scope.$watch('filters.filter', function (value, old) { if (value !== old) $scope.resourceTableParams.reload(); });

    $scope.excludedClick = function (resource, $event) {
        if ($event) $event.stopPropagation();
        webApiService.post('api/MonitorViews/' + $scope.monitorView.MonitorViewId + '/ExcludeResource', { ResourceId: resource.ResourceId }, $scope.apiCallResources).then(function () {
            $scope.monitorView.Resources = ($scope.monitorView.Resources || []).filter(function (r) { return r.ResourceId !== resource.ResourceId; });
            $scope.resourcesInMonitorViewManager.items.display = $scope.monitorView.Resources;
            $scope.resourceTableParams.reload();
        });
    };
}
