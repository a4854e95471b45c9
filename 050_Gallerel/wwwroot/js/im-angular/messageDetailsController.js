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
// with the event's transport contracts, services, contracts and integrations. Its Comments tab lists the comments that
// came with the event (setComments) and adds one (POST api/Comments, not a blank one), then lists them again (api/Comments).
gallerelApp.controller('flowEventController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.commentsCount = 0;
    $scope.newComment = { Text: '' };
    $scope.commentsCall = webApiService.connection();
    $scope.showRepositoryModel = function (tabId) { $('a[href="#' + tabId + '"]').tab('show'); };
    $scope.init = function (logViewId, eventId, logDatabaseId) {
        $scope.event = { logViewId: logViewId, eventId: eventId, logDatabaseId: logDatabaseId };
    };
    $scope.setComments = function (comments) {
        $scope.comments = comments;
        $scope.commentsCount = comments.length;
    };
    $scope.addComment = function () {
        if (!$scope.newComment.Text.trim()) return;
        return webApiService.post('api/Comments?' + $.param($scope.event), { Text: $scope.newComment.Text }, $scope.commentsCall).then(function () {
            $scope.newComment.Text = '';
            return webApiService.get('api/Comments', $scope.event, $scope.commentsCall);
        }).then(function (result) { $scope.setComments(result.items); });
    };
}]);
