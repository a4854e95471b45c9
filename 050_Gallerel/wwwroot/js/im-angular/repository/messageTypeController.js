// The edit page of a message type (/Repository/ItemEdit?item=MessageType&id=N): loads it from api/MessageTypes/{id} and saves it there
// with PUT (a new one with POST to api/MessageTypes), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('messageTypeController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'messageType', 'api/MessageTypes', 'MessageTypes');
}]);

// A message type's statistics (Repository/MessageTypes/MessageTypeStatisticsPartial, in Full Details): init names the
// scope value that holds the message type; the end points it was logged on (api/MessageTypes/{id}/LogPoints) in an
// ng-table, filtered by name, time range ("from - to") and deleted end points, again for each message type shown.
gallerelApp.controller('messageTypeStatisticsController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    var format = 'YYYY-MM-DD HH:mm:ss';
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', dateFromTo: '', includeDeleted: false };
    $scope.statistics = { noId: true, loaded: false, total: 0 };
    $scope.showDatePicker = function () { $('[name=dateFromTo]').focus(); };

    $scope.init = function (ngModel) {
        $scope.tableParams = new NgTableParams({ page: 1, count: 10 }, {
            getData: function (params) {
                if ($scope.statistics.noId) return [];
                var range = ($scope.filters.dateFromTo || '').split(' - '), sorting = params.orderBy()[0];
                var query = { NumberOfItems: params.count(), Page: params.page(), Filter: $scope.filters.filter, IncludeDeleted: $scope.filters.includeDeleted };
                if (range.length === 2) { query.DateTimeStart = moment(range[0], format).format(); query.DateTimeEnd = moment(range[1], format).format(); }
                if (sorting) query.OrderBy = sorting.substring(1) + (sorting.charAt(0) === '-' ? ' desc' : '');
                return webApiService.get('api/MessageTypes/' + $scope.messageType.MessageTypeId + '/LogPoints', query, $scope.apiCalls).then(function (result) {
                    params.total($scope.statistics.total = result.pagination.TotalNumberOfItemsAvailable || result.items.length);
                    $scope.statistics.loaded = true;
                    return result.items;
                });
            }
        });
        $scope.$watch(ngModel, function (item) {
            $scope.messageType = item;
            $scope.statistics = { noId: !(item && item.MessageTypeId), loaded: false, total: 0 };
            if (!$scope.statistics.noId) $scope.tableParams.reload();
        });
        $scope.$watch('filters', function (value, old) { if (value !== old && !$scope.statistics.noId) $scope.tableParams.reload(); }, true);
    };

    // The Information's Reset of Max Body Size and Max Recent Body Size: the message type saved with the reset flag set
    // (PUT api/MessageTypes/{id}), then shown as 069 answers it, with the sizes it now holds.
    function reset(flag) {
        var messageType = angular.extend({}, $scope.messageType);
        messageType[flag] = true;
        return webApiService.put('api/MessageTypes/' + messageType.MessageTypeId, messageType, $scope.apiCalls).then(function (result) {
            angular.extend($scope.messageType, result.items[0]);
        });
    }
    $scope.resetMaxSeenSize = function () { return reset('ResetMaxSeenSize'); };
    $scope.resetMaxSeenRecentSize = function () { return reset('ResetMaxSeenRecentSize'); };
}]);
