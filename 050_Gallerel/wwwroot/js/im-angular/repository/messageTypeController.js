// The edit page of a message type (/Repository/ItemEdit?item=MessageType&id=N): loads it from api/MessageTypes/{id} and saves it there
// with PUT (a new one with POST to api/MessageTypes), once its required fields are filled in (repositoryManagers.item).
gallerelApp.controller('messageTypeController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'messageType', 'api/MessageTypes', 'MessageTypes');
}]);
