// Integrations (/Repository/Integrations): the integrations from api/Integrations in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page. Its BizTalk part: integrationArticle, whose row items show
// where the integration has linked Articles.
gallerelApp.controller('integrationsController', ['$scope', 'repositoryManagers', 'bizTalkIntegrationArticleService', function ($scope, repositoryManagers, bizTalkIntegrationArticleService) {
    repositoryManagers.list($scope, 'api/Integrations');
    $scope.integrationArticle = bizTalkIntegrationArticleService($scope);
    $scope.canRegenerate = function (integration) { return $scope.integrationArticle.hasArticles(integration.IntegrationId, $scope.tableData); };
}]);
