// editRepositoryItemModalController: a repository item's Quick Edit (Modals/Repository/EditIntegrationModal,
// EditSystemModal, _EditRepositoryItemModal over EditRepositoryItemModal, Text the item's type): `init(modalId, manager,
// text)` gives the page's manager the modal, which opens on the item of api/<Text>s/N in the item's own form (a
// service's with the systems to choose from); Save PUTs it there once its form is valid, closes and hands what was saved
// to manager.saved. A service's Direction or System changed asks first, as on the service page (serviceChangeConfirms:
// ConfirmModalChangeDirection, ConfirmModalChangeSystem): Yes keeps the change and drops the relations with other
// services it loses, No puts the old value back.
gallerelApp.controller('editRepositoryItemModalController', ['$scope', 'webApiService', 'serviceChangeConfirms', function ($scope, webApiService, serviceChangeConfirms) {
    var manager, name, Text;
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
                ModalHandle.prototype.open.call($scope.modal);
            });
        };
        return $scope.modal;
    };

    serviceChangeConfirms($scope);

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
