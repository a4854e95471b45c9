// Domains (/Repository/Domains): the domains from api/Domains in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page.
gallerelApp.controller('domainsController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/Domains');
}]);
