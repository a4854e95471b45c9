// Resources (/Admin/Resources): the resources from api/Resources in an ng-table filtered by name, deleted ones on
// request; a row's Monitor Views menu lists the views that hold it (api/Resources/{id}/MonitorViews), and Delete and
// Restore act on the resource set by setSelectedResource once their confirm modal is answered; Hard Delete
// (hardDelete.confirm) too, through POST api/Resources/HardDelete/Batch; a row's expand button shows its log text. The
// With Selected menu's Delete, Restore, Manage Tags and Permanently Delete of the checked resources (multiCheck, batch:
// api/Resources/Delete|Restore|Tags/Batch; hardDelete).
gallerelApp.controller('resourcesController', ['$scope', 'NgTableParams', 'webApiService', 'withSelectedBatch', 'hardDeleteBatch',
    function ($scope, NgTableParams, webApiService, withSelectedBatch, hardDeleteBatch) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted };
            return webApiService.get('api/Resources', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.numberOfItems = $scope.pagination.length = total;
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    // Loading states the menu shows: 1 loading, 2 listed, 3 none found.
    $scope.toggleMonitorViewsList = function ($event, resource) {
        $event.stopPropagation();
        $scope.monitorViewsListLoading = 1;
        webApiService.get('api/Resources/' + resource.ResourceId + '/MonitorViews').then(function (result) {
            $scope.monitorViewsList = result.items;
            $scope.monitorViewsListLoading = result.items.length ? 2 : 3;
        });
    };

    // A row's expand button: a row under it with the resource's last log text, removed again by a second click (the
    // button's carets turn).
    $scope.expandResource = function ($event, resourceId) {
        var button = $($event.currentTarget), row = button.closest('tr'), next = row.next('.resource-expanded');
        button.children().toggleClass('ng-hide');
        if (next.length) return next.remove();
        var resource = $scope.tableData.filter(function (r) { return r.ResourceId === resourceId; })[0] || {};
        $('<tr class="resource-expanded"><td><pre class="m-0 small"></pre></td></tr>').insertAfter(row)
            .find('td').attr('colspan', row.children().length).find('pre').text(resource.LogText || 'No log text.');
    };

    $scope.setSelectedResource = function (resource) { $scope.selectedResource = resource; };

    $scope.deleteResource = function () {
        webApiService.remove('api/Resources/' + $scope.selectedResource.ResourceId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDeleteResource').modal('hide');
            $scope.tableParams.reload();
        });
    };

    withSelectedBatch.attach($scope, 'api/Resources', 'ResourceId');
    $scope.hardDelete = hardDeleteBatch($scope.multiCheck, { modalId: 'ConfirmModalHardDeleteResources', done: function () { $scope.tableParams.reload(); }, send: function (resources) {
        return webApiService.post('api/Resources/HardDelete/Batch', { Ids: resources.map(function (resource) { return resource.ResourceId; }) }, $scope.apiCalls);
    } });

    $scope.restoreResource = function () {
        webApiService.put('api/Resources/' + $scope.selectedResource.ResourceId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestoreResource').modal('hide');
            $scope.tableParams.reload();
        });
    };
}]);
