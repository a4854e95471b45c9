// Monitor views widget (dashboard, /Monitor): how many of the user's monitor views are in each state, from
// localapi/MonitorViews (optionally only a state or an integration).
gallerelApp.controller('monitorViewsWidgetController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.counts = [];
    $scope.total = 0;
    $scope.init = function (statusCode, integrationId) {
        var query = { numberOfItems: 1000, page: 1 };
        if (statusCode) query.statusCode = statusCode;
        if (integrationId) query.integrationId = integrationId;
        return webApiService.get('localapi/MonitorViews', query, $scope.apiCalls).then(function (result) {
            var byState = {};
            result.items.forEach(function (view) { byState[view.StatusCode] = (byState[view.StatusCode] || 0) + 1; });
            $scope.counts = Object.keys(byState).sort().map(function (code) {
                return { statusCode: +code, name: StatusCodeHelper.getName(code), count: byState[code] };
            });
            $scope.total = result.items.length;
        });
    };
}]);
