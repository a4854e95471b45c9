// Contracts (/Repository/Contracts): the contracts from api/Contracts in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page. With Mapify the view loads the component types'
// categories (componentTypes.categories()) for its Category filter, whose choice the list sends as componentTypeCategory
// (not as selectDirectors' categoryId).
gallerelApp.controller('contractsController', ['$scope', 'repositoryManagers', 'componentTypes', function ($scope, repositoryManagers, componentTypes) {
    repositoryManagers.list($scope, 'api/Contracts', function () { return { categoryId: null, componentTypeCategory: componentTypes.categoryName($scope.filters.category) }; });
    $scope.loadComponentTypeCategoryFilter = function () {
        componentTypes.categories().then(function (values) { $scope.selectDirectorCategories = { values: values }; });
    };
}]);
