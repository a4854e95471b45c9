// Category (/Admin/Category/{id}): one category's name, description and web site, loaded from
// api/Categories/{id}; Save (once the Name is given) puts it to api/Categories/{id} (repositoryManagers.item).
gallerelApp.controller('categoryController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.item($scope, 'category', 'api/Categories', 'Categories');
}]);
