// A saved map's page (/Repository/Map/{id}) names the map to the diagram through its manager. The map's edit page
// (/Repository/ItemEdit?item=Map&id=N, init(id, true)) loads it from api/Maps/{id} and saves it there
// (repositoryManagers.item), and hands it to the editable diagram, whose searches write their settings into it. A new
// map opened from a map's Mapify view (?settings=, the diagram's search settings) starts with them.
gallerelApp.controller('mapController', ['$scope', '$window', 'repositoryManagers', function ($scope, $window, repositoryManagers) {
    repositoryManagers.item($scope, 'map', 'api/Maps', 'Maps');
    var load = $scope.init;
    $scope.init = function (mapId, edit) {
        $scope.mapManager = { mapId: mapId };
        if (!edit) return;
        load(mapId);
        var settings = mapId == null && /[?&]settings=([^&]*)/.exec($window.location.search);
        if (settings) angular.extend($scope.map, angular.fromJson(decodeURIComponent(settings[1])));
        $scope.$watch('map', function (map) { $scope.mapManager.map = map; });
    };
}]);
