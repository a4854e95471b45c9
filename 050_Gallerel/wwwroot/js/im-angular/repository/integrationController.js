// The edit page of an integration (/Repository/ItemEdit?item=Integration&id=N): loads it from api/Integrations/{id} and saves it there
// with PUT (a new one with POST to api/Integrations), once its required fields are filled in (repositoryManagers.item);
// its BizTalk part: integrationArticle.
gallerelApp.controller('integrationController', ['$scope', 'repositoryManagers', 'bizTalkIntegrationArticleService', function ($scope, repositoryManagers, bizTalkIntegrationArticleService) {
    repositoryManagers.item($scope, 'integration', 'api/Integrations', 'Integrations');
    $scope.integrationArticle = bizTalkIntegrationArticleService($scope);
}]);
