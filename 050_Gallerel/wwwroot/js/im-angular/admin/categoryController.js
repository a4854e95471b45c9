// Category (/Admin/Category/{id}): one category's name, description and web site, loaded from
// api/Categories/{id}; Save (once the Name is given) puts it to api/Categories/{id}.
gallerelApp.controller('categoryController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id) {
        webApiService.get('api/Categories/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.category = result.items[0];
        });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.category.Name) return;
        webApiService.put('api/Categories/' + $scope.category.CategoryId, $scope.category, $scope.apiCalls).then(function (result) {
            $scope.category = result.items[0] || $scope.category;
            $scope.pristine = true;
        });
    };
}]);
