// The Full Details modal (Modals/EntityViewModal): hands itself to EntityViewModalService. It shows an item of a type
// EntityViewRegistry knows, from api/<Types>/{id}: its fields (EntityViewFields), its page links and the cards of the
// items it lists (EntityViewLinks), a message type's statistics, a BPM's diagram (Parts/BPMDiagram, read-only, through
// bpmDiagramManager); a named or listed item opens in the modal in its place.
gallerelApp.controller('entityViewModalController', ['$scope', 'webApiService', 'EntityViewModalService', 'EntityViewRegistry', 'EntityViewFields', 'EntityViewLinks', 'MapifyModalService', function ($scope, webApiService, EntityViewModalService, EntityViewRegistry, EntityViewFields, EntityViewLinks, MapifyModalService) {
    var vm = $scope.vm = { cards: [], infoFields: [], sections: [], specialSections: [], pageLinks: [], extraLinks: [] };
    $scope.modal = new ModalHandle();
    $scope.apiCalls = webApiService.connection();
    $scope.bpmDiagramManager = {};

    // The map types' view and edit permissions, as the server wrote them; a type without an entry is left to its page.
    $scope.init = function (modalId, permissions) {
        $scope.modal.setId(modalId);
        vm.permissions = permissions || {};
        EntityViewModalService.modal = { open: open, openItem: openItem };
    };
    function allowed(mapType, what) { return !vm.permissions[mapType] || vm.permissions[mapType][what]; }

    function openItem(item) {
        var type = EntityViewRegistry.ofItem(item);
        if (type) open(type.mapType, item[type.idKey], item.Name);
    }

    function open(mapType, id, name) {
        var type = EntityViewRegistry.get(mapType);
        angular.extend(vm, {
            isOpen: true, state: 'loading', item: null, infoFields: [], cards: [], pagePart: null, hasCustomFields: false,
            current: { mapType: mapType, id: id, name: name, info: { icon: type.iconHtml, name: type.name } },
            pageLinks: EntityViewLinks.pages(type, id, allowed(mapType, 'edit'))
        });
        $scope.modal.open();
        webApiService.get(type.route + '/' + id, null, $scope.apiCalls).then(function (result) {
            var item = vm.item = result.items[0];
            if (!item) { vm.state = 'notFound'; return; }
            vm.current.name = item.Name;
            vm.infoFields = EntityViewFields.info(item);
            vm.cards = EntityViewLinks.cards(item);
            vm.hasCustomFields = !!(item.CustomFields && item.CustomFields.length);
            vm.pagePart = mapType === MapTypeEnum.MessageType ? 'messageTypeStatistics' : mapType === MapTypeEnum.BPM ? 'bpmDiagram' : null;
            vm.state = 'ready';
            if (mapType === MapTypeEnum.BPM) $scope.bpmDiagramManager.draw(item);
        }, function () { vm.state = 'error'; });
    }

    vm.hasCards = function () { return vm.cards.some(function (card) { return card.items.length > 0; }); };
    vm.canNavigate = function (mapType) { return !!EntityViewRegistry.get(mapType) && allowed(mapType, 'view'); };
    vm.navigate = function (mapType, id, name) { open(mapType, id, name); };
    // The item in the Mapify modal, where the page has it (MapifyModalService).
    vm.canOpenInMapify = MapifyModalService.isAvailable;
    vm.openInMapify = function (mapType, id) { MapifyModalService.open(mapType, id); };
    vm.canCollapseCard = function () { return true; };
    vm.isCardCollapsed = function (card) { return !!card.collapsed; };
    vm.toggleCard = function (card) { card.collapsed = !card.collapsed; };
    vm.cardHeaderKeydown = function ($event, card) { if ($event.key === 'Enter' || $event.key === ' ') { $event.preventDefault(); vm.toggleCard(card); } };
}]);
