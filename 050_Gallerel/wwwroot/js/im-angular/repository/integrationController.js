// The edit page of an integration (/Repository/ItemEdit?item=Integration&id=N): loads it from api/Integrations/{id} and saves it there
// with PUT (a new one with POST to api/Integrations), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('integrationController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'integration', 'api/Integrations', 'Integrations');
}]);
