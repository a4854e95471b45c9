// End Points (/Repository/EndPoints): the end points from api/EndPoints in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page; its rows' BizTalk items and the With Selected menu's
// Document these ports: endPointArticle. The default End Point (0) is kept out of the menu's Delete.
gallerelApp.controller('endPointsController', ['$scope', 'repositoryManagers', 'bizTalkEndPointArticleService', function ($scope, repositoryManagers, bizTalkEndPointArticleService) {
    repositoryManagers.list($scope, 'api/EndPoints');
    $scope.batch.isProtected = function (endPoint) { return endPoint.EndPointId === 0; };
    $scope.endPointArticle = bizTalkEndPointArticleService;
}]);
