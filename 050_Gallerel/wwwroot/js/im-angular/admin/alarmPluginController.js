// Alarm Plugin (/Admin/AlarmPlugin/{id}, Admin/AlarmPlugins/AlarmPluginPartial): one alarm plugin's name, description
// and web site, with the monitor views it serves, loaded from api/Alarms/{id}, or a new one. A shipped (default)
// plugin keeps its name and is not deleted. Save (once the Name is given) puts it to api/Alarms/{id}, or posts a new
// one to api/Alarms; Delete and Restore once their confirm modal is answered. The Configuration tab's schema-driven
// fields (autoField), the test buttons and the distributed notifications are not written.
gallerelApp.controller('alarmPluginController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;
    $scope.autoField = null;
    $scope.container = {};

    $scope.init = function (id) {
        if (id == null) {
            $scope.alarmPlugin = { Name: '', MonitorViews: [] };
            $scope.addAlarmPlugin = true;
            return;
        }
        webApiService.get('api/Alarms/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.alarmPlugin = result.items[0];
            $scope.isDefaultAlarmPlugin = $scope.alarmPlugin.IsDefault;
            $scope.alarmPluginAvailable = true;
        });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.alarmPlugin || !$scope.alarmPlugin.Name) return;
        var saved = $scope.addAlarmPlugin ? webApiService.post('api/Alarms', $scope.alarmPlugin, $scope.apiCalls)
            : webApiService.put('api/Alarms/' + $scope.alarmPlugin.AlarmId, $scope.alarmPlugin, $scope.apiCalls);
        saved.then(function (result) {
            $scope.alarmPlugin = result.items[0] || $scope.alarmPlugin;
            $scope.addAlarmPlugin = false;
            $scope.alarmPluginAvailable = true;
            $scope.pristine = true;
        });
    };

    $scope.deleteAlarmPlugin = function () {
        webApiService.remove('api/Alarms/' + $scope.alarmPlugin.AlarmId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.alarmPlugin.IsDeleted = true;
        });
    };

    $scope.restoreAlarmPlugin = function () {
        webApiService.put('api/Alarms/' + $scope.alarmPlugin.AlarmId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.alarmPlugin.IsDeleted = false;
        });
    };
}]);
