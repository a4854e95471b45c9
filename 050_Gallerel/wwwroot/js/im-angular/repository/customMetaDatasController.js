// Custom Metadata (/Repository/CustomMetaDatas): the custom metadata from api/CustomMetaDatas in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page.
gallerelApp.controller('customMetaDatasController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/CustomMetaDatas');
}]);
