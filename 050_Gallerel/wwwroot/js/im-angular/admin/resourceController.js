// Resource (/Admin/Resource/{id}): one resource, loaded from api/Resources/{id}; Save (once the description changed)
// puts it to api/Resources/{id}, which keeps the resource's name (repositoryManagers.item).
gallerelApp.controller('resourceController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'resource', 'api/Resources', 'Resources');
}]);
