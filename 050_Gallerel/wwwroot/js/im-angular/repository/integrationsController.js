// Integrations (/Repository/Integrations): the integrations from api/Integrations in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page. init() gives the Copy API URL modal the list's address
// (apiURL: as filtered now; apiURL2: all of them). Its BizTalk part: integrationArticle, whose row items show
// where the integration has linked Articles; the With Selected menu's Regenerate from BizTalk counts the checked ones
// (countRegenerable) and refreshes their Articles (integrationArticle.refreshMany).
gallerelApp.controller('integrationsController', ['$scope', '$window', 'repositoryManagers', 'bizTalkIntegrationArticleService', function ($scope, $window, repositoryManagers, bizTalkIntegrationArticleService) {
    repositoryManagers.list($scope, 'api/Integrations');
    $scope.integrationArticle = bizTalkIntegrationArticleService($scope);
    $scope.canRegenerate = function (integration) { return $scope.integrationArticle.hasArticles(integration.IntegrationId, $scope.tableData); };
    $scope.countRegenerable = function () { return $scope.multiCheck.selected().filter($scope.canRegenerate).length; };
    $scope.init = function () {
        $scope.apiURL2 = $window.location.origin + webClientBaseUrl + 'api/Integrations';
        $scope.$watch('filters', function (filters) {
            $scope.apiURL = $scope.apiURL2 + '?' + $.param({ filter: filters.filter, includeDeleted: filters.includeDeleted });
        }, true);
    };
}]);
