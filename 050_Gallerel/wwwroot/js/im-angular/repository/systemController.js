// The edit page of a system (/Repository/ItemEdit?item=System&id=N): loads it from api/Systems/{id} and saves it there
// with PUT (a new one with POST to api/Systems), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('systemController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'system', 'api/Systems', 'Systems');
}]);
