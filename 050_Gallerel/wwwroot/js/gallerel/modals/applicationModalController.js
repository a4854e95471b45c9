// The application modal (Modals/ApplicationModal, on the article editor): its manager hands itself to
// init(modalId, manager) and gets the modal back to open and close. Nothing on the built pages opens it yet (the
// article's Applications card lists them only), so only that.
gallerelApp.controller('applicationModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.tableControl = { table: { all: { filters: {} }, selected: { filters: {} } } };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
}]);
