// The display fields modal (Modals/DisplayFieldsModal, on the monitor view's page): its manager hands itself to
// init(modalId, manager) and gets the modal back to open and close. With an empty selection, its "default" button
// takes the default fields of the manager's view type (api/DisplayFields/Default) and its "All" button shows the All
// tab. Nothing on the page opens it yet (the customized columns panel is a placeholder).
gallerelApp.controller('displayFieldModalController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
    $scope.getDefault = function () {
        webApiService.get('api/DisplayFields/Default', { viewType: $scope.manager.viewType }).then(function (result) {
            $scope.manager.items.selected = result.items;
        });
    };
    $scope.tab = function ($event, pane) {
        $event.preventDefault();
        $('a[href="' + pane + '"]').tab('show');
    };
}]);
