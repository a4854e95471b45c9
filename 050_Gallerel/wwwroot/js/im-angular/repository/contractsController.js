// Contracts (/Repository/Contracts): the contracts from api/Contracts in an ng-table (repositoryManagers.list), filtered by
// text, tags and deleted ones; each row links to its item page. With Mapify the view loads the component types'
// categories (api/C4ComponentTypes) for its component type filter.
gallerelApp.controller('contractsController', ['$scope', 'repositoryManagers', 'webApiService', function ($scope, repositoryManagers, webApiService) {
    repositoryManagers.list($scope, 'api/Contracts');
    $scope.loadComponentTypeCategoryFilter = function () {
        webApiService.get('api/C4ComponentTypes').then(function (result) {
            $scope.componentTypeCategories = result.items.map(function (type) { return type.Category; }).filter(function (category, i, all) { return category && all.indexOf(category) === i; });
        });
    };
}]);
