// System Parameters (/Admin/SystemParameters): the system parameters from api/SystemParameters in an ng-table that
// the filter narrows by key, value and description. On a parameter's page (/Admin/SystemParameter/{key}) `edit`
// loads the one parameter (api/SystemParameters/GetByKey/{key}) and `save` puts its value back
// (api/SystemParameters/{key}).
gallerelApp.controller('systemParametersController', ['$scope', '$q', '$filter', 'NgTableParams', 'webApiService', function ($scope, $q, $filter, NgTableParams, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '' };
    var systemParameters = null;

    $scope.tableParams = new NgTableParams({ page: 1, count: 50 }, {
        getData: function (params) {
            var loaded = systemParameters ? $q.when(systemParameters) :
                webApiService.get('api/SystemParameters', null, $scope.apiCalls).then(function (result) { return systemParameters = result.items; }, function () { return []; });
            return loaded.then(function (items) {
                var shown = $filter('filter')(items, $scope.filters.filter);
                params.total(shown.length);
                return shown.slice((params.page() - 1) * params.count(), params.page() * params.count());
            });
        }
    });

    $scope.$watch('filters.filter', function (value, old) { if (value !== old) $scope.tableParams.reload(); });

    $scope.edit = function (key) {
        $scope.key = key;
        webApiService.get('api/SystemParameters/GetByKey/' + encodeURIComponent(key), null, $scope.apiCalls).then(function (result) {
            $scope.systemParameter = result.items[0];
        });
    };

    $scope.save = function () {
        $scope.saved = false;
        webApiService.put('api/SystemParameters/' + encodeURIComponent($scope.key), $scope.systemParameter, $scope.apiCalls).then(function (result) {
            $scope.systemParameter = result.items[0] || $scope.systemParameter;
            $scope.saved = true;
        });
    };
}]);
