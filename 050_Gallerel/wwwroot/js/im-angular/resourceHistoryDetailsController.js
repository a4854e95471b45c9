// Resource history (/Monitor/ResourceHistoryDetails/{id}): the resource's monitor events, newest first, from
// localapi/MonitorViews/[{monitorViewId}/]Resources/{id}/MonitorEvents.
gallerelApp.controller('resourceHistoryDetailsController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.histories = [];
    $scope.init = function (resourceId, monitorViewId) {
        var url = 'localapi/MonitorViews/' + (monitorViewId != null ? monitorViewId + '/' : '') + 'Resources/' + resourceId + '/MonitorEvents';
        return webApiService.get(url, null, $scope.apiCalls).then(function (result) {
            $scope.histories = result.items;
        });
    };
}]);
