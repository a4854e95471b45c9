// Message details (/Log/ViewDetails): the event is rendered by the server; the page keeps the log view it came
// from, the state of its calls and whether the event was removed.
gallerelApp.controller('messageDetailsController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.eventIsDeleted = false;
    $scope.init = function (logViewId) {
        $scope.logViewId = logViewId;
    };
}]);

// One event's tabs (FlowEvent): its ids, from the server. Its Repository Model link shows the tab the server rendered
// with the event's transport contracts, services, contracts and integrations.
gallerelApp.controller('flowEventController', ['$scope', function ($scope) {
    $scope.commentsCount = 0;
    $scope.showRepositoryModel = function (tabId) { $('a[href="#' + tabId + '"]').tab('show'); };
    $scope.init = function (logViewId, eventId, logDatabaseId) {
        $scope.event = { logViewId: logViewId, eventId: eventId, logDatabaseId: logDatabaseId };
    };
}]);
