// Edit Custom Metadata of a map's item (Modals/DynamicEditModal): init(modalId) gives the page's ModalManager the modal,
// which opens on an item's map type and id: the item from its Web API route, its Custom Metadata in the custom metadata
// editor (a CustomMetaDataManager of the item's kind), and Save and close PUTs the item back. canEdit(type): the kinds
// that hold Custom Metadata.
gallerelApp.controller('dynamicEditModalController', ['$scope', 'webApiService', 'CustomMetaDataManager', function ($scope, webApiService, CustomMetaDataManager) {
    // Map type: its route and its CustomMetaDataRepositoryTypes flag.
    var kinds = { 1: ['api/Integrations', 0x1], 3: ['api/Services', 0x2], 6: ['api/MessageTypes', 0x4], 7: ['api/EndPoints', 0x8], 2: ['api/Systems', 0x10],
        4: ['api/Contracts', 0x20], 100: ['api/Resources', 0x40], 11: ['api/Articles', 0x80], 8: ['api/BPMs', 0x100], 9: ['api/Domains', 0x200] };
    $scope.apiCalls = webApiService.connection();
    $scope.init = function (modalId) {
        var modal = {
            canEdit: function (type) { return !!kinds[type]; },
            open: function (type, id, name) {
                var kind = kinds[type];
                $scope.name = name;
                $scope.route = kind[0] + '/' + id;
                $scope.customMetaDataManager = null;
                webApiService.get($scope.route, null, $scope.apiCalls).then(function (result) {
                    var manager = new CustomMetaDataManager(kind[0], kind[1]);
                    manager.repositoryItem = result.items[0];
                    $scope.customMetaDataManager = manager;
                });
                $('#' + modalId).modal('show');
            },
            close: function () { $('#' + modalId).modal('hide'); }
        };
        $scope.save = function () {
            webApiService.put($scope.route, $scope.customMetaDataManager.repositoryItem, $scope.apiCalls).then(modal.close);
        };
        return modal;
    };
}]);
