// The edit page of an end point (/Repository/ItemEdit?item=EndPoint&id=N): loads it from api/EndPoints/{id} and saves it there
// with PUT (a new one with POST to api/EndPoints), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('endPointController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'endPoint', 'api/EndPoints', 'EndPoints');
}]);
