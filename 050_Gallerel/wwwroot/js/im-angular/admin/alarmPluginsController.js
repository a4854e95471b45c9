// Alarm Plugins (/Admin/AlarmPlugins): the alarm plugins from api/Alarms in an ng-table filtered by name and the monitor
// view chosen (selectDirectors), deleted ones on request, with the monitor views each one serves
// (api/Alarms/GetMonitorViewsByAlarmIds); Delete, Delete Permanently and Restore act on the plugin set by
// setSelectedAlarmPlugin once their confirm modal is answered.
gallerelApp.controller('alarmPluginsController', ['$scope', 'NgTableParams', 'webApiService', 'selectDirectors', function ($scope, NgTableParams, webApiService, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };
    $scope.monitorViewsByAlarmId = {};

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters));
            return webApiService.get('api/Alarms', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                var ids = result.items.map(function (alarm) { return alarm.AlarmId; }).join(',');
                if (ids) webApiService.get('api/Alarms/GetMonitorViewsByAlarmIds', { alarmIds: ids }).then(function (views) {
                    views.items.forEach(function (pair) { $scope.monitorViewsByAlarmId[pair.Key] = pair.Value; });
                });
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted', 'filters.monitorView'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.setSelectedAlarmPlugin = function (alarmPlugin) { $scope.selectedAlarmPlugin = alarmPlugin; };

    function act(call, modalId) {
        call.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deleteAlarmPlugin = function () { act(webApiService.remove('api/Alarms/' + $scope.selectedAlarmPlugin.AlarmId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.permanentlyDeleteAlarmPlugin = function () { act(webApiService.remove('api/Alarms/' + $scope.selectedAlarmPlugin.AlarmId + '/HardDelete', $scope.apiCalls), 'ConfirmModalDeletePermanently'); };
    $scope.restoreAlarmPlugin = function () { act(webApiService.put('api/Alarms/' + $scope.selectedAlarmPlugin.AlarmId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
}]);
