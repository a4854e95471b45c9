// A saved map's page (/Repository/Map/{id}): names the map to the diagram through its manager.
gallerelApp.controller('mapController', ['$scope', function ($scope) {
    $scope.init = function (mapId) {
        $scope.mapManager = { mapId: mapId };
    };
}]);
