// Search Fields (/Admin/SearchFields): the search fields from api/SearchFields in an ng-table filtered by text, the data
// type chosen (selectDirectors) and the tags picked from a row's tag buttons, deleted ones on request; a field whose list has no expressions is marked
// (it takes no values). Delete and Restore act on the field set by setSelectedSearchField once their confirm modal
// is answered.
// The With Selected menu's Delete, Restore and Manage Tags of the checked fields (withSelectedBatch:
// POST api/SearchFields/Delete|Restore|Tags/Batch).
gallerelApp.controller('adminSearchFieldsController', ['$scope', 'NgTableParams', 'webApiService', 'withSelectedBatch', 'selectDirectors', function ($scope, NgTableParams, webApiService, withSelectedBatch, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', includeDeleted: false, tags: [] };
    $scope.tableData = [];
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted }, selectDirectors.query($scope.filters));
            if ($scope.filters.tags.length) query.tagIds = $scope.filters.tags.join(',');
            return webApiService.get('api/SearchFields', query, $scope.apiCalls).then(function (result) {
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

    $scope.$watchGroup(['filters.filter', 'filters.includeDeleted', 'filters.tags', 'filters.searchFieldDataType'], function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.selectDirectorTags = {
        open: function (tags) { $scope.filters.tags = (tags || []).map(function (tag) { return tag.TagId; }); }
    };

    $scope.checkIfCompleted = function (searchField) {
        var expressions = searchField.SearchFieldExpressions;
        return expressions && !expressions.length ? '<i class="fas fa-fw fa-triangle-exclamation text-warning" title="This Search Field has no expressions and gets no values"></i>' : '';
    };

    $scope.setSelectedSearchField = function (searchField) { $scope.selectedSearchField = searchField; };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.tableParams.reload();
        });
    }

    $scope.deleteSearchField = function () { act(webApiService.remove('api/SearchFields/' + $scope.selectedSearchField.SearchFieldId, $scope.apiCalls), 'ConfirmModalDelete'); };
    $scope.restoreSearchField = function () { act(webApiService.put('api/SearchFields/' + $scope.selectedSearchField.SearchFieldId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
    withSelectedBatch.attach($scope, 'api/SearchFields', 'SearchFieldId');
}]);
