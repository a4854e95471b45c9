// Log Audit Search (/LogAudit): Search sends the form's parameters as searchJson to LogAudit/Search, which asks the
// Web API and renders the audits found; the result goes into #LogAuditSearchResult.
gallerelApp.controller('logAuditController', ['$scope', '$http', function ($scope, $http) {
    $scope.searchParameters = { Users: [], Levels: [], Page: 1, NumberOfItems: 50 };

    $scope.search = function () {
        var search = angular.copy($scope.searchParameters);
        search.Users = search.Users.filter(function (user) { return user; });
        search.Levels = search.Levels.filter(function (level) { return level !== '' && level != null; }).map(Number);
        ['From', 'To', 'Operation', 'CorrelationId'].forEach(function (key) { if (!search[key]) delete search[key]; });
        return $http.get(webClientBaseUrl + 'LogAudit/Search', { params: { searchJson: JSON.stringify(search) } }).then(function (response) {
            $('#LogAuditSearchResult').html(response.data);
        }, function (response) {
            $('#LogAuditSearchResult').text('The search failed (' + response.status + ')');
        });
    };
}]);
