// editRepositoryItemModalController: a repository item's Quick Edit (Modals/Repository/EditIntegrationModal,
// EditSystemModal, _EditRepositoryItemModal over EditRepositoryItemModal, Text the item's type): `init(modalId, manager,
// text)` gives the page's manager the modal, which opens on the item of api/<Text>s/N in the item's own form (a
// service's with the systems to choose from); Save PUTs it there once its form is valid, closes and hands what was saved
// to manager.saved. A service's Direction or System changed asks first, as on the service page (ConfirmModalChangeDirection,
// ConfirmModalChangeSystem): Yes keeps the change and drops the relations with other services it loses, No puts the old
// value back.
gallerelApp.controller('editRepositoryItemModalController', ['$scope', 'webApiService', function ($scope, webApiService) {
    var manager, name, Text, kept = {};
    $scope.apiCalls = webApiService.connection();

    $scope.init = function (id, jsManager, text) {
        manager = jsManager;
        Text = text;
        name = text.charAt(0).toLowerCase() + text.slice(1);
        $scope.modal = new ModalHandle();
        $scope.modal.setId(id);
        $scope.modal.open = function (itemId) {
            $scope.pristine = true;
            if (Text === 'Service') webApiService.get('api/Systems', { numberOfItems: 1000, page: 1 }).then(function (result) { $scope.systems = result.items; });
            webApiService.get('api/' + Text + 's/' + itemId, null, $scope.apiCalls).then(function (result) {
                $scope[name] = result.items[0];
                kept = { Direction: result.items[0].Direction, System: result.items[0].System };
                ModalHandle.prototype.open.call($scope.modal);
            });
        };
        return $scope.modal;
    };

    $scope.onDirectionChanged = function () { if ($scope.service.Direction != kept.Direction) $('#ConfirmModalChangeDirection').modal('show'); };
    $scope.onSystemChanged = function () { if (($scope.service.System || {}).SystemId !== (kept.System || {}).SystemId) $('#ConfirmModalChangeSystem').modal('show'); };
    function related(keep) {
        ['ServiceRelationsInbound', 'ServiceRelationsOutbound'].forEach(function (list) {
            $scope.service[list] = ($scope.service[list] || []).filter(keep);
        });
    }
    $scope.changeDirectionOfService = function () {
        related(function () { return false; });
        kept.Direction = $scope.service.Direction;
        $('#ConfirmModalChangeDirection').modal('hide');
    };
    $scope.resetDirectionOfService = function () { $scope.service.Direction = kept.Direction; };
    $scope.changeSystemOfService = function () {
        var old = (kept.System || {}).SystemId;
        related(function (other) { return !other.System || other.System.SystemId !== old; });
        kept.System = $scope.service.System;
        $('#ConfirmModalChangeSystem').modal('hide');
    };
    $scope.resetSystemOfService = function () { $scope.service.System = kept.System; };

    $scope.save = function () {
        $scope.pristine = false;
        $scope.mainForm.$setSubmitted();
        if ($scope.mainForm.$invalid) return;
        var item = $scope[name];
        webApiService.put('api/' + Text + 's/' + item[Text + 'Id'], item, $scope.apiCalls).then(function (result) {
            $scope.modal.close();
            manager.saved(result.items[0] || item);
        });
    };
}]);
