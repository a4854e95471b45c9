// The monitor views' timeline (Monitor/MonitorTimelineChart, on /Monitor): each monitor view's states of the last 24
// hours, from api/MonitorViews/StatusHistory (in UTC, with the state each view had before them), one row a view in
// vis-timeline, each state lasting until the next change. Loaded and drawn when the timeline is first opened; the
// histories are kept on the scope under the name the part gives (ListOfTimelineControllers: monitorTimelines).
gallerelApp.controller('monitorTimelineChartController', ['$scope', 'webApiService', function ($scope, webApiService) {
    var colours = ['bg-success', 'bg-warning', 'bg-danger', 'bg-light', 'bg-dark', 'bg-danger'];
    var elementId, listName, timeline;
    $scope.apiCalls = webApiService.connection();

    $scope.init = function (id, list, open) {
        elementId = id;
        listName = list;
        if (open) return $scope.open();
    };

    $scope.open = function () {
        if (timeline) return;
        return webApiService.get('api/MonitorViews/StatusHistory', { alwaysIncludePreviousAndNext: true }, $scope.apiCalls).then(function (result) {
            var to = moment(), from = moment(to).subtract(1, 'days'), groups = [], items = [];
            $scope[listName] = result.items;
            result.items.forEach(function (history) {
                var view = history.MonitorView;
                groups.push({ id: view.MonitorViewId, content: view.Name });
                var changes = (history.Previous ? [history.Previous] : []).concat(history.List || []);
                changes.forEach(function (change, i) {
                    var end = changes[i + 1] ? moment.utc(changes[i + 1].DateTime) : to;
                    items.push({ group: view.MonitorViewId, start: moment.max(moment.utc(change.DateTime), from), end: end, type: 'range',
                        content: StatusCodeHelper.getName(change.StatusCode), className: colours[change.StatusCode] || '' });
                });
            });
            timeline = new vis.Timeline(document.getElementById(elementId), items, groups, { start: from, end: to, stack: false });
        });
    };
}]);
