// The alarm plugins modal (Modals/AlarmPluginModal, on the monitor view's page): its manager hands itself to
// init(modalId, manager) and gets the modal back to open and close. Nothing on the page opens it yet (the Alarm
// Plugins card is a placeholder), so only that.
gallerelApp.controller('alarmPluginModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
}]);
