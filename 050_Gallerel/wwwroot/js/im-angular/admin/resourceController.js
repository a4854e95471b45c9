// Resource (/Admin/Resource/{id}): one resource, loaded from api/Resources/{id}; Save (once the description changed)
// puts it to api/Resources/{id}, which keeps the resource's name.
gallerelApp.controller('resourceController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;
    var stop;

    function show(resource) {
        if (stop) stop();
        $scope.resource = resource;
        var loaded = resource.Description;
        stop = $scope.$watch('resource.Description', function (value) { $scope.pristine = value === loaded; });
    }

    $scope.init = function (id) {
        webApiService.get('api/Resources/' + id, null, $scope.apiCalls).then(function (result) { show(result.items[0]); });
    };

    $scope.save = function () {
        if ($scope.pristine) return;
        webApiService.put('api/Resources/' + $scope.resource.ResourceId, $scope.resource, $scope.apiCalls).then(function (result) {
            show(result.items[0] || $scope.resource);
        });
    };
}]);
