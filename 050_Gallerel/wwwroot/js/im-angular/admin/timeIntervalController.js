// Time Interval (/Admin/TimeInterval/{id}): one time interval's quantity, unit and description, loaded from
// api/TimeIntervals/{id}, or a new one from the page's blank model (timeIntervalModel), the units from the page's
// timeUnits. A changed quantity or unit is checked to be free (api/TimeIntervals/[N/]IsAvailable) before Save
// (once something changed) puts it to api/TimeIntervals/{id}, or posts a new one to api/TimeIntervals (to the time
// interval configuration the page was opened from, if any).
gallerelApp.controller('timeIntervalController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.timeUnits = $window.timeUnits || [];
    $scope.pristine = true;
    var stop, configurationId, requests = 0;

    function show(timeInterval) {
        if (stop) stop();
        $scope.timeInterval = timeInterval;
        $scope.pristine = true;
        $scope.inUse = false;
        var loaded = angular.copy(timeInterval);
        stop = $scope.$watch('timeInterval', function (value) {
            $scope.pristine = angular.equals(value, loaded);
            if (value.Quantity === loaded.Quantity && value.Unit === loaded.Unit) { requests++; $scope.inUse = $scope.nameCheckPending = false; return; }
            if (value.Quantity == null || value.Unit == null) return;
            $scope.nameCheckPending = true;
            // Only the answer to the latest check counts (one is sent a keystroke).
            var asked = ++requests, url = 'api/TimeIntervals/' + (value.TimeIntervalId ? value.TimeIntervalId + '/' : '') + 'IsAvailable';
            webApiService.get(url, { quantity: value.Quantity, unit: value.Unit }, $scope.apiCalls).then(function (result) {
                if (asked === requests) $scope.inUse = result.items[0] === false;
            }).finally(function () { if (asked === requests) $scope.nameCheckPending = false; });
        }, true);
    }

    $scope.unitName = function (unit) {
        var found = $scope.timeUnits.filter(function (u) { return u.Value === unit; })[0];
        return found ? found.Text : unit;
    };

    $scope.init = function (id, timeIntervalConfigurationId) {
        configurationId = timeIntervalConfigurationId;
        if (id == null) {
            show(angular.copy($window.timeIntervalModel || {}));
            $scope.addTimeInterval = true;
            return;
        }
        webApiService.get('api/TimeIntervals/' + id, null, $scope.apiCalls).then(function (result) {
            show(result.items[0]);
            $scope.timeIntervalAvailable = true;
        });
    };

    $scope.save = function () {
        if ($scope.pristine || $scope.nameCheckPending || $scope.inUse || ($scope.TimeIntervalForm && $scope.TimeIntervalForm.$invalid)) return;
        var saved = $scope.addTimeInterval
            ? webApiService.post('api/TimeIntervals' + (configurationId != null ? '?timeIntervalConfigurationId=' + configurationId : ''), $scope.timeInterval, $scope.apiCalls)
            : webApiService.put('api/TimeIntervals/' + $scope.timeInterval.TimeIntervalId, $scope.timeInterval, $scope.apiCalls);
        saved.then(function (result) {
            show(result.items[0] || $scope.timeInterval);
            $scope.addTimeInterval = false;
            $scope.timeIntervalAvailable = true;
        });
    };
}]);
