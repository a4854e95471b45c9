// The display fields modal (Modals/DisplayFieldsModal, on the monitor view's page): its manager hands itself to
// init(modalId, manager) and gets the modal back to open and close. Nothing on the page opens it yet (the customized
// columns panel is a placeholder), so only that.
gallerelApp.controller('displayFieldModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
}]);
