// Contracts (/Repository/Contracts): the contracts from api/Contracts in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page.
gallerelApp.controller('contractsController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/Contracts');
}]);
