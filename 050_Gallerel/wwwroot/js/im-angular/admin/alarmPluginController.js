// Alarm Plugin (/Admin/AlarmPlugin/{id}, Admin/AlarmPlugins/AlarmPluginPartial): one alarm plugin's name, description
// and web site, with the monitor views it serves, loaded from api/Alarms/{id}, or a new one. A shipped (default)
// plugin keeps its name and is not deleted. Save (once the Name is given) puts it to api/Alarms/{id}, or posts a new
// one to api/Alarms; Delete and Restore once their confirm modal is answered. The Configuration tab holds its type
// (a default plugin, api/Alarms?onlyDefaults=true): a new type takes that type's default configuration
// (api/Alarms/{guid}/GetDefaultConfiguration); its schema-driven fields (autoField: the schema from
// api/Alarms/{id}/WithFields) are not drawn, as npm serves no autofields. Execute and Restore Alarm test send the plugin
// an Error or an OK alarm (api/Alarms/{id}/ExecuteTest, through the Monitoring Service), and the Distributed
// Notifications tab lists what it sent (distributedNotifications, monitorViewController.js).
gallerelApp.controller('alarmPluginController', ['$scope', 'webApiService', 'distributedNotifications', 'viewsModals', function ($scope, webApiService, distributedNotifications, viewsModals) {
    $scope.apiCalls = webApiService.connection();
    // The Monitor Views card's Edit: the monitor view picker puts the chosen views on the plugin, which Save sends.
    $scope.monitorViewsManager = viewsModals.manager($scope, 'EditMonitorViews', 'alarmPlugin.MonitorViews', 'MonitorViewId');
    $scope.pristine = true;
    $scope.autoField = null;
    $scope.container = {};

    $scope.init = function (id) {
        if (id == null) {
            $scope.alarmPlugin = { Name: '', MonitorViews: [] };
            $scope.addAlarmPlugin = true;
            // A new plugin starts on the first type, whose picker and configuration then show.
            return $scope.selectDirectorAlarmPluginTypes.load().then(function () {
                $scope.container.alarmPluginType = $scope.selectDirectorAlarmPluginTypes.values[0];
                $scope.onAlarmPluginTypeChange();
            });
        }
        webApiService.get('api/Alarms/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.alarmPlugin = result.items[0];
            $scope.isDefaultAlarmPlugin = $scope.alarmPlugin.IsDefault;
            $scope.alarmPluginAvailable = true;
        });
        webApiService.get('api/Alarms/' + id + '/WithFields').then(function (result) { $scope.autoField = { schema: result.items[0].Fields }; });
    };

    // The type picker: the default plugins by name.
    $scope.selectDirectorAlarmPluginTypes = {
        values: [],
        load: function ($select) {
            return webApiService.get('api/Alarms', { onlyDefaults: true, numberOfItems: 100, filter: $select ? $select.search : '' }).then(function (result) {
                $scope.selectDirectorAlarmPluginTypes.values = result.items;
            });
        },
        loadMore: angular.noop
    };

    // A type picked: its plugin and default settings replace the plugin's.
    $scope.onAlarmPluginTypeChange = function () {
        var type = $scope.container.alarmPluginType;
        if (!type) return;
        webApiService.get('api/Alarms/' + type.Assembly.PluginGUID + '/GetDefaultConfiguration', null, $scope.apiCalls).then(function (result) {
            var configuration = result.items[0];
            $scope.alarmPlugin.Assembly = configuration.plugin.Assembly;
            $scope.alarmPlugin.Settings = configuration.Settings;
            $scope.autoField = { schema: configuration.SettingsSchema };
        });
    };

    // The Control card's tests: an Error alarm, then an OK one to restore (MonitorStatusCode 2 and 0).
    function test(status) {
        // The Web API tests the plugin it is given, a new one too (its id unused, 0).
        webApiService.post('api/Alarms/' + ($scope.alarmPlugin.AlarmId || 0) + '/ExecuteTest', { alarm: $scope.alarmPlugin, status: status }, $scope.apiCalls).then(function (result) {
            $scope.apiCalls.message = 'Alarm test sent' + (result.items[0] ? ': ' + result.items[0] : '');
        });
    }
    $scope.alarmPluginExecuteAlarmTest = function () { test(2); };
    $scope.alarmPluginRestoreAlarmTest = function () { test(0); };

    $scope.showDistributedNotificationsTable = function () {
        $scope.distributedNotifications = distributedNotifications({ AlarmIds: [$scope.alarmPlugin.AlarmId] });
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
