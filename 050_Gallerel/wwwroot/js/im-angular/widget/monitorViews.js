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

// A monitor view list's user-notification badges (Admin/MonitorViews): for the views the list shows (its tableData),
// the notifications from api/UserNotifications/GetByMonitorViews, one badge a notification on each view it names (or on
// every view, for one about all monitor views), put on the list's scope as monitorViewNotifications.
gallerelApp.controller('widgetMonitorViewNotifications', ['$scope', 'webApiService', function ($scope, webApiService) {
    var badges = {}, apiCalls = webApiService.connection();
    $scope.setApiCalls = function (connection) { apiCalls = connection; };
    $scope.$parent.monitorViewNotifications = {
        hasBadges: function (id) { return !!(badges[id] && badges[id].length); },
        getBadges: function (id) { return badges[id] || []; }
    };
    $scope.init = function () {
        $scope.$watch('tableData', function (views) {
            var ids = (views || []).map(function (view) { return view.MonitorViewId; });
            badges = {};
            if (!ids.length) return;
            webApiService.get('api/UserNotifications/GetByMonitorViews', { ids: ids.join(',') }, apiCalls).then(function (result) {
                result.items.forEach(function (notification) {
                    var named = (notification.MonitorViews || []).map(function (view) { return view.MonitorViewId; });
                    ids.forEach(function (id) {
                        if (notification.AllMonitorViews || named.indexOf(id) >= 0) (badges[id] = badges[id] || []).push({ text: notification.Title });
                    });
                });
            });
        });
    };
}]);
