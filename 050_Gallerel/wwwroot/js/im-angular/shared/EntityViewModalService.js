// EntityViewModalService: the page's Full Details modal (Modals/EntityViewModal, whose entityViewModalController hands
// itself over as the service's modal when it starts). On every scope, showFull($event, item) shows a list row's item
// (its type told by its id, ServiceId ...), showFullIntegration($event, id) an integration.
gallerelApp.factory('EntityViewModalService', [function () {
    var service = {
        modal: null,
        open: function (mapType, id) { if (service.modal) service.modal.open(mapType, id); },
        openItem: function (item) { if (service.modal) service.modal.openItem(item); }
    };
    return service;
}]);

gallerelApp.run(['$rootScope', 'EntityViewModalService', function ($rootScope, EntityViewModalService) {
    $rootScope.showFull = function ($event, item) { EntityViewModalService.openItem(item); };
    $rootScope.showFullIntegration = function ($event, id) { EntityViewModalService.open(MapTypeEnum.Integration, id); };
}]);
