// Log Views (/Log): the log views the user may open, from localapi/LogViews, in an ng-table filtered by name and tags.
// A row's Duplicate: the duplicate modal (DuplicateManager, POST api/LogViews/N/Duplicate), then the list reloads.
// The With Selected menu's Delete, Restore and Manage Tags of the checked views (withSelectedBatch:
// POST api/LogViews/Delete|Restore|Tags/Batch), the Admin Log View (0) kept out.
gallerelApp.controller('logViewsController', ['$scope', 'NgTableParams', 'webApiService', 'DuplicateManager', 'withSelectedBatch', function ($scope, NgTableParams, webApiService, DuplicateManager, withSelectedBatch) {
    $scope.defaultConnection = webApiService.connection();
    $scope.filters = { filter: '', tags: [] };
    $scope.tableData = [];
    $scope.pagination = { length: 0 };
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
            return webApiService.get('localapi/LogViews', query, $scope.defaultConnection).then(function (result) {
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

    $scope.$watch('filters.filter', function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    // A row's tags filter the list by those tags.
    $scope.selectDirectorTags = {
        open: function (tags) {
            $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; });
            $scope.tableParams.reload();
        }
    };

    // Duplicate and Delete work on the selected log view (a row's Delete picks it), after their modal asks.
    $scope.setSelectedLogView = function (logView) { $scope.selectedLogView = logView; };

    $scope.duplicateManager = new DuplicateManager('api/LogViews', function () { $scope.tableParams.reload(); });
    $scope.duplicateSelectedLogView = function (logView) {
        $scope.selectedLogView = logView;
        $scope.duplicateManager.open(logView.LogViewId);
    };

    $scope.deleteLogView = function () {
        webApiService.remove('api/LogViews/' + $scope.selectedLogView.LogViewId, $scope.defaultConnection).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.tableParams.reload();
        });
    };
    withSelectedBatch.attach($scope, 'api/LogViews', 'LogViewId');
    $scope.batch.isProtected = function (logView) { return logView.LogViewId === 0; }; // the Admin Log View
}]);
