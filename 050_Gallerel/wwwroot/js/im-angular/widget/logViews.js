// Log views widget (dashboard): how many log views the user may open, from localapi/LogViews.
gallerelApp.controller('logViewsWidgetController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.count = null;
    webApiService.get('localapi/LogViews', { numberOfItems: 1, page: 1 }, $scope.apiCalls).then(function (result) {
        $scope.count = result.pagination.TotalNumberOfItemsAvailable != null ? result.pagination.TotalNumberOfItemsAvailable : result.items.length;
    });
}]);
