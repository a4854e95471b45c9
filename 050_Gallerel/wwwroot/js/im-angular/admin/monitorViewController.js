// Monitor View in Administration (/Admin/MonitorView/{id}, the "Edit/Add Monitor View" pages,
// Admin/MonitorViews/MonitorViewPartial): one monitor view's name, description and web site, with its roles,
// integrations and alarm plugins, loaded from api/MonitorViews/{id}, or a new one from the page's blank model
// (monitorViewModel: the default roles, the application's or monitor agent's name). The roles are picked in the role
// modal through `rolesManager`, the integrations and alarm plugins in theirs through `integrationsManager` and
// `alarmPluginsManager` (the cards' Edit); the display field modal registers with `customizedColumns`. Save (once the Name and a role are given) puts it to api/MonitorViews/{id}, or posts a new one
// to api/MonitorViews; Delete and Restore once their confirm modal is answered. The Resources tab (the live resources,
// the included ones) and the customized columns panel are not written.
gallerelApp.controller('adminMonitorViewController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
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
        });
    };

    // The role modal registers itself here, opens on the monitor view's roles and hands back the ones confirmed.
    $scope.rolesManager = {
        setModal: function (modal) { this.modal = modal; },
        open: function () { this.modal.open($scope.monitorView.Roles); },
        confirm: function (roles) { $scope.monitorView.Roles = roles; }
    };
    $scope.integrationsManager = new ListManager($scope, 'monitorView.Integrations');
    $scope.alarmPluginsManager = new ListManager($scope, 'monitorView.Alarms');
    // The customized columns are resource columns (DisplayFieldViewType HealthMonitoring).
    $scope.customizedColumns = { setModal: function (modal) { this.modal = modal; }, items: { selected: [] }, viewType: 128 };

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
