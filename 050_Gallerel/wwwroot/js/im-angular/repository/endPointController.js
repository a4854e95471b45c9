// The edit page of an end point (/Repository/ItemEdit?item=EndPoint&id=N): loads it from api/EndPoints/{id} and saves it there
// with PUT (a new one with POST to api/EndPoints), once its required fields are filled in (repositoryManagers.item); its
// BizTalk buttons: endPointArticle.
gallerelApp.controller('endPointController', ['$scope', 'repositoryManagers', 'bizTalkEndPointArticleService', function ($scope, repositoryManagers, bizTalkEndPointArticleService) {
    repositoryManagers.item($scope, 'endPoint', 'api/EndPoints', 'EndPoints');
    $scope.endPointArticle = bizTalkEndPointArticleService;
}]);

// An end point's page (/Repository/EndPoint/N): the end point from api/EndPoints/{id} (its Services card and the
// statistics read it), the C4 diagrams that use it from api/EndPoints/{id}/c4usage, Print, and its BizTalk buttons' runs.
gallerelApp.controller('endPointViewController', ['$scope', '$window', 'webApiService', 'bizTalkEndPointArticleService', function ($scope, $window, webApiService, bizTalkEndPointArticleService) {
    $scope.apiCalls = webApiService.connection();
    $scope.endPointArticle = bizTalkEndPointArticleService;
    $scope.c4Usages = [];

    $scope.init = function (id) {
        webApiService.get('api/EndPoints/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.endPoint = result.items[0];
        });
        webApiService.get('api/EndPoints/' + id + '/c4usage').then(function (result) { $scope.c4Usages = result.items; });
    };

    $scope.printView = function () { $window.print(); };
}]);

// The recorded message types of an end point (Repository/EndPoints/EndPointStatisticsPartial): init names the scope
// value that holds the end point; its log points (api/EndPoints/{id}/LogPoints) in an ng-table, filtered by name,
// time range ("from - to") and deleted message types, and their event counts drawn as a bar chart.
gallerelApp.controller('endPointStatisticsController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    var format = 'YYYY-MM-DD HH:mm:ss', chart;
    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', dateFromTo: '', includeDeleted: false };
    $scope.statistics = { noId: false, loaded: false, total: 0 };
    $scope.pagination = { length: 0 };

    $scope.daysToKeep = function (days) { return days > 0 ? days : 'Forever'; };
    $scope.showDatePicker = function () { $('[name=dateFromTo]').focus(); };

    function draw(logPoints) {
        var canvas = document.querySelector('canvas[name=MetricsChart]');
        if (!window.Chart || !canvas || !canvas.getContext || !canvas.getContext('2d')) return;
        if (chart) chart.destroy();
        chart = new Chart(canvas, {
            type: 'bar',
            data: { labels: logPoints.map(function (p) { return p.MessageType && p.MessageType.Name; }), datasets: [{ label: 'Events', data: logPoints.map(function (p) { return p.Count; }) }] },
            options: { maintainAspectRatio: false }
        });
    }

    $scope.init = function (ngModel) {
        $scope.tableParams = new NgTableParams({ page: 1, count: 10 }, {
            getData: function (params) {
                var item = $scope.$eval(ngModel);
                if (!item || !item.EndPointId) return [];
                var range = ($scope.filters.dateFromTo || '').split(' - ');
                var sorting = params.orderBy()[0];
                var query = { NumberOfItems: params.count(), Page: params.page(), Filter: $scope.filters.filter, IncludeDeleted: $scope.filters.includeDeleted };
                if (range.length === 2) { query.DateTimeStart = moment(range[0], format).format(); query.DateTimeEnd = moment(range[1], format).format(); }
                if (sorting) query.OrderBy = sorting.substring(1) + (sorting.charAt(0) === '-' ? ' desc' : '');
                return webApiService.get('api/EndPoints/' + item.EndPointId + '/LogPoints', query, $scope.apiCalls).then(function (result) {
                    var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                    params.total(total);
                    $scope.statistics.total = $scope.pagination.length = total;
                    $scope.statistics.loaded = true;
                    draw(result.items);
                    return result.items;
                });
            }
        });
        // The table loads once the page's end point is there (a new one, without an id, has no statistics).
        var stop = $scope.$watch(ngModel, function (item) {
            if (!item) return;
            stop();
            $scope.statistics.noId = !item.EndPointId;
            if (!$scope.statistics.noId) $scope.tableParams.reload();
        });
        $scope.$watch('filters', function (value, old) { if (value !== old && !$scope.statistics.noId) $scope.tableParams.reload(); }, true);
    };
}]);
