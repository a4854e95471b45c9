// MapifyModalService: the Mapify modal, the Blazor component Components/MapifyModal that the layout renders on the
// repository pages when Mapify is active. Its module (js/gallerel/mapifyModal.js) puts the component's reference on
// window.gallerelMapifyBridge once the circuit is up; openMapifyModal(mapType, id) on every scope opens an item (a
// MapTypeEnum value or its name) with its relations at depth 1 and the relation limit 100. Blazor passes no default
// values, so OpenFromJs gets all six of its arguments.
gallerelApp.factory('MapifyModalService', [function () {
    var service = {
        isAvailable: function () { return !!window.gallerelMapifyBridge; },
        open: function (mapType, id) {
            var name = typeof mapType === 'number' ? Object.keys(MapTypeEnum).filter(function (key) { return MapTypeEnum[key] === mapType; })[0] : mapType;
            if (!service.isAvailable() || !name || !(id > 0)) return;
            return window.gallerelMapifyBridge.invokeMethodAsync('OpenFromJs', name, +id, null, null, 1, 100);
        }
    };
    return service;
}]);

gallerelApp.run(['$rootScope', 'MapifyModalService', function ($rootScope, MapifyModalService) {
    $rootScope.openMapifyModal = function (mapType, id) { return MapifyModalService.open(mapType, id); };
}]);
