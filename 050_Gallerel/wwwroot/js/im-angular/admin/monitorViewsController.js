// Monitor Views in Administration (/Admin/MonitorViews): every monitor view with its state from api/MonitorViews in an
// ng-table filtered by text, state and integration (selectDirectors) and by the tags picked from a row's tag buttons,
// deleted ones on request. Delete and
// Restore act on the view set by setSelectedMonitorView once their confirm modal is answered; Duplicate opens the
// duplicate modal on the view (DuplicateManager, POST api/MonitorViews/N/Duplicate), then the list reloads.
// The With Selected menu's Delete, Restore and Manage Tags of the checked views (withSelectedBatch:
// POST api/MonitorViews/Delete|Restore|Tags/Batch).
gallerelApp.controller('adminMonitorViewsController', ['$scope', 'NgTableParams', 'webApiService', 'DuplicateManager', 'withSelectedBatch', 'selectDirectors', function ($scope, NgTableParams, webApiService, DuplicateManager, withSelectedBatch, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.apiCallsNotifications = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false, tags: [] };
    $scope.tableData = [];
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters));
            if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
            return webApiService.get('api/MonitorViews', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = total;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted', 'filters.tags', 'filters.statusCode', 'filters.integration'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.selectDirectorTags = {
        open: function (tags) { $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; }); }
    };

    $scope.setSelectedMonitorView = function (monitorView) { $scope.selectedMonitorView = monitorView; };

    $scope.duplicateManager = new DuplicateManager('api/MonitorViews', function () { $scope.tableParams.reload(); });
    $scope.duplicateSelectedMonitorView = function (monitorView) {
        $scope.selectedMonitorView = monitorView;
        $scope.duplicateManager.open(monitorView.MonitorViewId);
    };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deleteMonitorView = function () { act(webApiService.remove('api/MonitorViews/' + $scope.selectedMonitorView.MonitorViewId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restoreMonitorView = function () { act(webApiService.put('api/MonitorViews/' + $scope.selectedMonitorView.MonitorViewId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
    withSelectedBatch.attach($scope, 'api/MonitorViews', 'MonitorViewId');
}]);
