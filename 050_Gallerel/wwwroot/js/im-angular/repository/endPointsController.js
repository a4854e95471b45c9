// End Points (/Repository/EndPoints): the end points from api/EndPoints in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page; its rows' BizTalk items: endPointArticle.
gallerelApp.controller('endPointsController', ['$scope', 'repositoryManagers', 'bizTalkEndPointArticleService', function ($scope, repositoryManagers, bizTalkEndPointArticleService) {
    repositoryManagers.list($scope, 'api/EndPoints');
    $scope.endPointArticle = bizTalkEndPointArticleService;
}]);
