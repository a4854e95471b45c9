// Last audit logs widget (dashboard): the latest log audits, of one level or all (-1), from
// Widget/GetTopXLogAuditsByLevel.
gallerelApp.controller('auditLogsWidgetController', ['$scope', '$http', function ($scope, $http) {
    $scope.logAudits = [];
    $scope.init = function (top, level) {
        return $http.get(webClientBaseUrl + 'Widget/GetTopXLogAuditsByLevel', { params: { top: top, level: level } }).then(function (response) {
            $scope.logAudits = response.data;
        }, function (response) {
            $scope.message = 'The log audits could not be read (' + response.status + ')';
        });
    };
}]);
