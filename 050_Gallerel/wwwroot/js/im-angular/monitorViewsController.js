// Monitor Views (/Monitor): the monitor views the user may open with their state, from localapi/MonitorViews
// (optionally only those in a state or of an integration), in an ng-table filtered by name, tags and the integration
// chosen (selectDirectors).
// The With Selected menu's Delete, Restore and Manage Tags of the checked views (withSelectedBatch:
// POST api/MonitorViews/Delete|Restore|Tags/Batch).
gallerelApp.controller('monitorViewsController', ['$scope', 'NgTableParams', 'webApiService', 'nCommon', 'withSelectedBatch', 'selectDirectors', function ($scope, NgTableParams, webApiService, nCommon, withSelectedBatch, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', tags: [] };
    $scope.tableData = [];
    $scope.pagination = { length: 0 };
    $scope.numberOfItems = 0;
    $scope.formatDurationHumanized = nCommon.formatDurationHumanized;
    $scope.fromOffsetToLocalFormatted = nCommon.fromOffsetToLocalFormatted;

    $scope.init = function (statusCode, integrationId) {
        $scope.statusCode = statusCode;
        $scope.integrationId = integrationId;
        $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
            getData: function (params) {
                var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
                if (statusCode != null) query.statusCode = statusCode;
                if (integrationId != null) query.integrationId = integrationId;
                if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
                angular.extend(query, selectDirectors.query($scope.filters));
                return webApiService.get('localapi/MonitorViews', query, $scope.apiCalls).then(function (result) {
                    var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                    params.total(total);
                    $scope.tableData = result.items;
                    $scope.numberOfItems = $scope.pagination.length = total;
                    return result.items;
                }, function (message) {
                    $scope.tableData = [];
                    $scope.tableData.message = message;
                    return [];
                });
            }
        });
    };

    $scope.$watchGroup(['filters.filter', 'filters.integration'], function (value, old) { if (value !== old && $scope.tableParams) $scope.tableParams.reload(); });

    $scope.selectDirectorTags = {
        open: function (tags) {
            $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; });
            $scope.tableParams.reload();
        }
    };

    // A row's Delete picks the monitor view; Yes in its confirm modal deletes it.
    $scope.setSelectedMonitorView = function (monitorView) { $scope.selectedMonitorView = monitorView; };

    $scope.deleteMonitorView = function () {
        webApiService.remove('api/MonitorViews/' + $scope.selectedMonitorView.MonitorViewId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.tableParams.reload();
        });
    };
    withSelectedBatch.attach($scope, 'api/MonitorViews', 'MonitorViewId');
}]);
