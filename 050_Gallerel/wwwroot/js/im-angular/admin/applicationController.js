// Application (/Admin/Application/{id}): one application's name, description and web site, loaded from
// api/Applications/{id}; Save (once the Name is given) puts it to api/Applications/{id} (repositoryManagers.item).
gallerelApp.controller('applicationController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'application', 'api/Applications', 'Applications');
}]);
