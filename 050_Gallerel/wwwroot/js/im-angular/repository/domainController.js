// The edit page of a domain (/Repository/ItemEdit?item=Domain&id=N): loads it from api/Domains/{id} and saves it there
// with PUT (a new one with POST to api/Domains), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('domainController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'domain', 'api/Domains', 'Domains');
}]);
