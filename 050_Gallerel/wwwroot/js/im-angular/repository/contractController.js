// The edit page of a contract (/Repository/ItemEdit?item=Contract&id=N): loads it from api/Contracts/{id} and saves it there
// with PUT (a new one with POST to api/Contracts), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('contractController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'contract', 'api/Contracts', 'Contracts');
}]);
