// Systems (/Repository/Systems): the systems from api/Systems in an ng-table (repositoryManagers.list), filtered by
// text, tags, deleted ones and C4 type (selectDirectorC4Types: c4EntityResolver's C4 types, sent as c4Type); each row
// links to its item page. Its BizTalk part: systemArticle.
gallerelApp.controller('systemsController', ['$scope', 'repositoryManagers', 'bizTalkSystemArticleService', 'c4EntityResolver', function ($scope, repositoryManagers, bizTalkSystemArticleService, c4EntityResolver) {
    var c4TypeIcons = ['fas fa-fw fa-minus', 'fas fa-fw fa-cube', 'fas fa-fw fa-cloud', 'fas fa-fw fa-user', 'fas fa-fw fa-user-tie'];
    $scope.selectDirectorC4Types = { values: c4EntityResolver.c4Types.map(function (name, i) { return { Value: i, Name: name, Icon: c4TypeIcons[i] }; }) };
    repositoryManagers.list($scope, 'api/Systems', function () { return { c4Type: $scope.filters.c4Type && $scope.filters.c4Type.Value }; });
    $scope.systemArticle = bizTalkSystemArticleService($scope);
}]);
