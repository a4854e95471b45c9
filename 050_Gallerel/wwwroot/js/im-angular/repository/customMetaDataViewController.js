// A custom metadata's page (/Repository/CustomMetaData/N): the custom metadata from api/CustomMetaDatas/{id} (its values,
// or for a table its first value's rows) and its relations, the repository items that use it, from
// api/CustomMetaDatas/Uses in an ng-table, filtered by name, deleted items, the repository type chosen (selectDirectors) and
// the values picked (inverted on request).
gallerelApp.controller('customMetaDataViewController', ['$scope', 'NgTableParams', 'webApiService', 'selectDirectors', function ($scope, NgTableParams, webApiService, selectDirectors) {
    $scope.apiCalls = webApiService.connection();
    $scope.OPTIONS = { INVERT: 1, EXISTS: 2 };
    $scope.filters = { filter: '', includeDeleted: false };
    $scope.tableData = [];
    $scope.pagination = {};
    $scope.numberOfItems = 0;

    $scope.optionEnabled = function (filter, option) { return !!filter && (filter.Options & option) !== 0; };
    $scope.optionChange = function (filter, option) { filter.Options ^= option; };
    $scope.filterCustomValues = function (search) {
        return function (value) { return !search || String(value.Value).toLowerCase().indexOf(search.toLowerCase()) >= 0; };
    };

    // The Web API's filters: the items that hold this custom metadata, or one of the values picked.
    function customMetaDataFilters() {
        var picked = $scope.filters.customMetaDatas[0];
        var options = picked.Options & $scope.OPTIONS.INVERT;
        if (!picked.Values.length) return [{ CustomMetaDataId: $scope.customMetaDataId, Options: options | $scope.OPTIONS.EXISTS }];
        return picked.Values.map(function (value) { return { CustomMetaDataId: $scope.customMetaDataId, Options: options, Value: value.Value }; });
    }

    $scope.init = function (id) {
        $scope.customMetaDataId = id;
        webApiService.get('api/CustomMetaDatas/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.customMetaData = result.items[0];
            var values = $scope.customMetaData.CustomValues || [];
            if (values.length && values[0].Value) { try { $scope.tableValue = JSON.parse(values[0].Value); } catch (e) { $scope.tableValue = null; } }
            $scope.filters.customMetaDatas = [{ CustomMetaData: $scope.customMetaData, Values: [], Options: 0 }];
            $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
                getData: function (params) {
                    var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter, includeDeleted: $scope.filters.includeDeleted, customMetaDataFiltersJson: JSON.stringify(customMetaDataFilters()) }, selectDirectors.query($scope.filters));
                    var sorting = params.orderBy()[0];
                    if (sorting) query.orderBy = sorting.substring(1) + (sorting.charAt(0) === '-' ? ' desc' : '');
                    return webApiService.get('api/CustomMetaDatas/Uses', query, $scope.apiCalls).then(function (result) {
                        $scope.pagination = result.pagination;
                        $scope.numberOfItems = result.pagination.TotalNumberOfItemsAvailable || 0;
                        params.total($scope.numberOfItems);
                        return $scope.tableData = result.items;
                    }, function (message) {
                        $scope.tableData = [];
                        $scope.tableData.message = message;
                        return [];
                    });
                }
            });
            $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);
        });
    };
}]);
