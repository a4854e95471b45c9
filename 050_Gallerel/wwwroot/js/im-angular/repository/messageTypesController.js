// Message Types (/Repository/MessageTypes): the message types from api/MessageTypes in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page.
gallerelApp.controller('messageTypesController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/MessageTypes');
}]);
