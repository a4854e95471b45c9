// The edit page of custom metadata (/Repository/ItemEdit?item=CustomMetaData&id=N): loads it from api/CustomMetaDatas/{id} and saves it there
// with PUT (a new one with POST to api/CustomMetaDatas), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('customMetaDataController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'customMetaData', 'api/CustomMetaDatas', 'CustomMetaDatas');
}]);
