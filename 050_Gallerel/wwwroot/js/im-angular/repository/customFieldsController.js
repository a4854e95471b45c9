// Custom Fields (/Repository/CustomFields): the custom fields from api/CustomFields in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page.
gallerelApp.controller('customFieldsController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/CustomFields');
}]);
