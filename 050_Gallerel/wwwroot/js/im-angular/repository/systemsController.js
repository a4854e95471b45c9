// Systems (/Repository/Systems): the systems from api/Systems in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page. Its BizTalk part: systemArticle.
gallerelApp.controller('systemsController', ['$scope', 'repositoryManagers', 'bizTalkSystemArticleService', function ($scope, repositoryManagers, bizTalkSystemArticleService) {
    repositoryManagers.list($scope, 'api/Systems');
    $scope.systemArticle = bizTalkSystemArticleService($scope);
}]);
