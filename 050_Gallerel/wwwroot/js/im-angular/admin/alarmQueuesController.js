// Alarm Queue (/Admin/AlarmQueues): the alarms waiting to be sent again, from api/Alarms/SearchAlarmQueue in an
// ng-table filtered by text, with the queue's size unfiltered and its retry limit (the answer's headers). A row's
// retry counter is reset or the row deleted, or all counters reset or the whole queue purged, once the confirm modal
// is answered.
gallerelApp.controller('alarmQueuesController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '' };
    $scope.tableData = [];
    $scope.numberOfItems = $scope.unfilteredNumberOfItems = $scope.maxRetries = 0;
    $scope.pagination = { length: 0 };
    $scope.floor = Math.floor;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            return webApiService.get('api/Alarms/SearchAlarmQueue', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                $scope.unfilteredNumberOfItems = parseInt(result.headers('X-Unfiltered-Number-Of-Items'), 10) || total;
                $scope.maxRetries = parseInt(result.headers('X-Alarm-Queue-Max-Retries'), 10) || 0;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters.filter', function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.isRetriesExhausted = function (item) { return $scope.maxRetries > 0 && item.Retries >= $scope.maxRetries; };
    $scope.getRetriesTitle = function (item) {
        return $scope.isRetriesExhausted(item) ? 'The alarm has been tried ' + item.Retries + ' times and is no longer retried' : 'Tried ' + item.Retries + ' times';
    };
    $scope.copyToClipboard = function (text, $event) {
        $event.stopPropagation();
        navigator.clipboard.writeText(text || '');
    };

    $scope.setSelected = function (item) { $scope.selected = item; };

    function done(call, modalId) {
        call.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.delete = function () { done(webApiService.remove('api/Alarms/DeleteAlarmQueue/' + $scope.selected.AlarmQueueId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.resetRetries = function () { done(webApiService.put('api/Alarms/ResetAlarmQueueRetries/' + $scope.selected.AlarmQueueId, null, $scope.apiCalls), 'ConfirmModalResetRetries'); };
    $scope.resetAllRetries = function () { done(webApiService.put('api/Alarms/ResetAllAlarmQueueRetries', null, $scope.apiCalls), 'ConfirmModalResetAllRetries'); };
    $scope.deleteAll = function () { done(webApiService.remove('api/Alarms/PurgeAlarmQueue', $scope.apiCalls), 'ConfirmModalPurge'); };
}]);
