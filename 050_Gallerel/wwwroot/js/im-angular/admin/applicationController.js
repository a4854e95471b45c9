// Application (/Admin/Application/{id}): one application's name, description and web site, loaded from
// api/Applications/{id}; Save (once the Name is given) puts it to api/Applications/{id}.
gallerelApp.controller('applicationController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id) {
        webApiService.get('api/Applications/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.application = result.items[0];
        });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.application.Name) return;
        webApiService.put('api/Applications/' + $scope.application.ApplicationId, $scope.application, $scope.apiCalls).then(function (result) {
            $scope.application = result.items[0] || $scope.application;
            $scope.pristine = true;
        });
    };
}]);
