// Integrations (/Repository/Integrations): the integrations from api/Integrations in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page.
gallerelApp.controller('integrationsController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/Integrations');
}]);
