// Articles, Snippets, Templates and Document Profiles (/Repository/Articles, ...): one view, its document type in the
// element's data-article-context; the articles of that type from api/Articles in an ng-table.
gallerelApp.controller('articlesController', ['$scope', '$element', 'repositoryManagers', function ($scope, $element, repositoryManagers) {
    $scope.articleContext = angular.fromJson($element.attr('data-article-context') || '{}');
    repositoryManagers.list($scope, 'api/Articles', { documentType: $scope.articleContext.articleDocumentType || 0 });
}]);
