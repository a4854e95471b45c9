// The edit page of a custom field (/Repository/ItemEdit?item=CustomField&id=N): loads it from api/CustomFields/{id} and saves it there
// with PUT (a new one with POST to api/CustomFields), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('customFieldController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'customField', 'api/CustomFields', 'CustomFields');
}]);
